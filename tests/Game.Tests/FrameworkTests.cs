/*
 * Checks two pieces of the UI framework directly, with no boot. Opened screens stack, so the back
 * key is handled only by the top screen. The coin display follows the player's coin total.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

public class FrameworkTests : GameTest
{
    [Fact]
    public void ScreensStackAndTheBackKeyReachesTheTopOne()
    {
        bool closed = false;
        Callback close = () => closed = true;
        // Init is a coroutine, and one MoveNext runs it to its first yield before any screen is
        // opened.
        UIManager.Instance.Init().MoveNext();
        var intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra(UITipWindow.TYPE, TipWindowType.Normal);
        intent.PutExtra(UITipWindow.TITLE, "title");
        intent.PutExtra(UITipWindow.BTN_CLOSE_CALLBACK, close);
        UIManager.Instance.OpenUI(intent);
        Assert.Equal("title", TextAt("UIRoot/UITipWindow/Normal/TxtTitle"));
        Assert.False(GameRest.Instance.RunTimer);

        // LoadingSimple now sits above the tip window, so the first back must not fire the tip
        // window's close callback.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple);
        Do("back");
        Assert.False(closed);
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        Do("back");
        Assert.True(closed);

        // The rest timer is off while the tip window is open and runs again after it closes. The
        // GameObject is gone only after one more frame.
        UIManager.Instance.CloseUI(EUITYPE.TipWindow);
        Assert.True(GameRest.Instance.RunTimer);
        EngineHost.Frame();
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.TipWindow));
        Assert.Null(EngineHost.Find("UIRoot/UITipWindow"));
    }

    [Fact]
    public void ACoinChangeReachesTheCoinDisplay()
    {
        ProxyPlayer.Instance.InitUserInfo();
        // Setting CoinTotal later updates the text with no further call on the displayer.
        CoinDisplayer coins = Object.Instantiate(Resources.Load<GameObject>("CoinDisplayer")).GetComponent<CoinDisplayer>();
        coins.Init(5, true);
        Assert.Equal("5", coins.GetComponentInChildren<Text>().text);

        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = 42;
        Assert.Equal("42", coins.GetComponentInChildren<Text>().text);
    }
}
