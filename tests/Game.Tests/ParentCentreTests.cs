/*
 * Drives the parent centre behind the shape lock and checks what reaches the settings, the server,
 * the device and the file system. OpenParentCentre boots either signed in or as a guest, closes
 * any ad, opens the lock and picks the right shape; the tests then switch tabs and press buttons.
 * Results are read from PlayerPrefs, the single user held by the server, the lines AndroidDevice
 * records for toasts, shares, web views and copies, files in the data folder, and mails that
 * arrive in an SMTP sink folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

public class ParentCentreTests : GameTest
{
    private const string Centre = "UIRoot/UISetting/";

    /// <summary>Boots to the main menu (signed in, or as a guest) and enters the parent centre through the lock.</summary>
    private void OpenParentCentre(bool signIn = false)
    {
        if (signIn)
        {
            SignInAtBoot();
        }
        else
        {
            BootToMainMenu();
        }
        CloseAdIfShown();
        Do("click UIRoot/UIMainMenu/_btnParentCenter", "wait 1");
        PickShape(true);
    }

    private static bool Said(string text)
    {
        // Searches every line recorded so far, so an earlier line with the same text also matches.
        return AndroidDevice.Lines.Any(line => line.Contains(text));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheParentLockLetsOnlyTheRightShapeThrough(bool right)
    {
        BootToMainMenu();
        Do("click UIRoot/UITipAd/CloseAdBtn", "wait 1", "click UIRoot/UIMainMenu/_btnParentCenter", "wait 1");
        // The question text names a shape; its entry's Id is also the name of the lock's picture,
        // and ShapeData ids start at 1, so entry id - 1 holds the sprite's path.
        string id = XmlManager.Instance.ShapeData.List.First(s => s.Shape == TextAt("UIRoot/UIParentLock/QuestionT")).Id.ToString();
        Image picture = EngineHost.Find("UIRoot/UIParentLock/bg/" + id).GetComponent<Image>();
        Assert.Equal(XmlManager.Instance.ShapeData.List[int.Parse(id) - 1].Path, picture.sprite.name);

        PickShape(right);
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.ParentLock));
        // The lock closes either way: the right shape opens the account page, and a wrong one
        // returns to the main menu.
        Assert.Equal(right, Shown(Centre + "AccountPage"));
        Assert.Equal(!right, Shown("UIRoot/UIMainMenu"));
    }

    [Fact]
    public void TabsShowTheirPagesAndDiscoveryNeedsTheNetwork()
    {
        OpenParentCentre();
        Do("click " + Centre + "Tabs/Tab4");
        Assert.True(Shown(Centre + "AboutUsPage"));
        Assert.False(Shown(Centre + "AccountPage"));

        // Network type 0 is set before the discovery tab is clicked, so the tab is refused and the
        // about page stays.
        AndroidDevice.NetworkType = 0;
        Do("wait 1", "click " + Centre + "Tabs/Tab3");
        Assert.True(Shown(Centre + "AboutUsPage"));
        Assert.False(Shown(Centre + "DiscoveryPage"));
    }

    [Fact]
    public void SettingsAreKeptAndPersonalisedPushReachesTheServer()
    {
        OpenParentCentre(signIn: true);
        // Rest1 stores 20 minutes and Times0 stores 3 plays; cancelling the audio tip still leaves
        // music switched off.
        Do("click " + Centre + "Tabs/Tab2", "click " + Centre + "SettingPage/RestTime/Rest1", "click " + Centre + "SettingPage/PlayTimes/Times0");
        Do("click " + Centre + "SettingPage/_btnAudioSwitch", "wait 1", "click UIRoot/UITipWindow/Normal/BtnCancel");
        Do("click " + Centre + "SettingPage/_btnPushSwitch", "wait 1");

        Assert.Equal(20, PlayerPrefs.GetInt("RestTime"));
        Assert.Equal(3, PlayerPrefs.GetInt("RestPlayTimes"));
        Assert.Equal(0, PlayerPrefs.GetInt("MusicSwitch"));
        // Turning push off stores Privacy 0 on the player's server record.
        Assert.Equal(0, Server.State.Users.Values.Single().Privacy);
        Assert.True(Shown(Centre + "SettingPage/_pushSwitchNormal"));
    }

    [Fact]
    public void TheDayCountFromTheSettingsRefusesANewGameOnceReached()
    {
        OpenParentCentre();
        Do("click " + Centre + "Tabs/Tab2", "click " + Centre + "SettingPage/PlayTimes/Times0");
        // With a limit of 3 plays, two recorded plays still allow a game and the third reaches the
        // limit.
        ProxyPlayer.Instance.AddTodayLearnPlayTimes();
        ProxyPlayer.Instance.AddTodayLearnPlayTimes();
        Assert.True(GameRest.Instance.PlayTimesPermissions());
        ProxyPlayer.Instance.AddTodayLearnPlayTimes();
        Assert.False(GameRest.Instance.PlayTimesPermissions());
    }

    [Fact]
    public void TheRestScreenComesAfterTheSetMinutesAndOnlyTheRightShapeOpensIt()
    {
        OpenParentCentre();
        // With Rest0 the rest screen is not up at 590 s and is up 11 s later; only the right shape
        // closes it, and Time.timeScale is back to 1 afterward.
        Do("click " + Centre + "Tabs/Tab2", "click " + Centre + "SettingPage/RestTime/Rest0", "wait 590");
        Assert.False(Shown("UIRoot/UIRest"));
        Do("wait 11");
        Assert.True(Shown("UIRoot/UIRest/_txtTime"));

        Do("click UIRoot/UIRest/_unlockBtn", "wait 1");
        PickShape(false);
        Assert.True(Shown("UIRoot/UIRest"));
        Do("click UIRoot/UIRest/_unlockBtn", "wait 1");
        PickShape(true);
        Assert.False(Shown("UIRoot/UIRest"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void RestoringResourcesCopiesBackADamagedBundle()
    {
        OpenParentCentre();
        string bundle = Path.Combine(DataDir, "Android", "games", "g1");
        // Overwrites bundle g1, and restoring puts back its content, its own path plus a newline;
        // a second restore finds nothing to restore.
        File.WriteAllText(bundle, "damaged");
        Do("click " + Centre + "Tabs/Tab2", "click " + Centre + "SettingPage/_btnRestoreRes", "wait 3");
        Assert.Equal("修复成功，请返回继续学习噢~", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
        Assert.Equal("games/g1\n", File.ReadAllText(bundle));

        Do("click UIRoot/UITipWindow/Normal/BtnOK", "click " + Centre + "SettingPage/_btnRestoreRes", "wait 3");
        Assert.Equal("无需恢复资源，请返回继续学习噢~", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
    }

    [Fact]
    public void TheReportShowsTheModulesAndSharesItsPicture()
    {
        OpenParentCentre(signIn: true);
        Do("click " + Centre + "Tabs/Tab1");
        Assert.Equal("数与数字", TextAt(Centre + "ReportPage/_learnDataContainer/LearnDataItem(Clone)/_txtModuleName"));
        Assert.Equal("12860", TextAt(Centre + "ReportPage/_txtUserCnt"));

        Do("click " + Centre + "ReportPage/_btnShare", "wait 1");
        Assert.True(File.Exists(Path.Combine(DataDir, "Android", "Texture", "Share", "ReportShare.png")));
        // The share app's package is added after the picture is saved, so this share is the one
        // that succeeds and closes the sheet.
        AndroidDevice.InstalledPackages.Add("com.tencent.mm");
        Do("click UIRoot/UIShare/_btnWechat", "wait 1");
        Assert.True(Said("[Android] Share WeChat"));
        Assert.False(Shown("UIRoot/UIShare"));
    }

    [Fact]
    public void AShareNeedsItsAppAndACancelledShareKeepsTheSheet()
    {
        OpenParentCentre();
        Do("click " + Centre + "Tabs/Tab4", "click " + Centre + "AboutUsPage/_btnShare", "wait 1", "click UIRoot/UIShare/_btnQQ");
        Assert.True(Said("[Android] MakeToast 请安装QQ客户端"));

        // Share state 3 keeps the sheet, and state 1 closes it.
        Do("native PlatformCallback {\"msg_type\":\"share\",\"share_state\":\"3\",\"platform\":\"QQ\"}");
        Assert.True(Shown("UIRoot/UIShare"));
        Do("native PlatformCallback {\"msg_type\":\"share\",\"share_state\":\"1\",\"platform\":\"QQ\"}", "wait 1");
        Assert.False(Shown("UIRoot/UIShare"));
    }

    [Fact]
    public void TheWechatGuideJumpsOnlyWhenWechatIsInstalled()
    {
        OpenParentCentre(signIn: true);
        Do("click " + Centre + "Tabs/Tab1", "click " + Centre + "ReportPage/_btnAD", "wait 1", "click UIRoot/UIGuideToWechat/_btnGo");
        Assert.True(Said("[Android] MakeToast 请安装微信客户端"));
        AndroidDevice.InstalledPackages.Add("com.tencent.mm");
        Do("click UIRoot/UIGuideToWechat/_btnGo", "wait 1");
        Assert.True(Said("[Android] JumpToOtherPackage com.tencent.mm"));
        Assert.False(Shown("UIRoot/UIGuideToWechat"));
    }

    [Fact]
    public void DiscoveryItemsOpenAsTheirAdTypeSays()
    {
        OpenParentCentre();
        Do("click " + Centre + "Tabs/Tab3", "click " + Centre + "DiscoveryPage/Banner/Container/BannerItem(Clone)/_btn");
        Do("click " + Centre + "DiscoveryPage/News/Container/NewsItem(Clone)/_btn");
        // Each web view line holds the URL, the title and the ad type; an item with no title
        // leaves two spaces.
        Assert.True(Said("ShowWebView http://127.0.0.1:" + Server.Port + "/page/banner1 Counting games 0"));
        Assert.True(Said("ShowWebView http://127.0.0.1:" + Server.Port + "/page/news1  3"));
        Do("drag " + Centre + "DiscoveryPage/Banner -500 0", "wait 1");
        // A 500-unit drag left snaps the banner container to the next page at -1000 and moves the
        // selected dot.
        Assert.Equal(-1000f, ((RectTransform)EngineHost.Find(Centre + "DiscoveryPage/Banner/Container").transform).anchoredPosition.x);
        Assert.Equal("UI_Dot_Selected", EngineHost.Find(Centre + "DiscoveryPage/Banner/Dots/Dot(Clone)").GetComponent<Image>().sprite.name);

        // Invokes the second banner's click directly; its page opens only after the right shape is
        // picked on the lock it raises.
        EngineHost.Find(Centre + "DiscoveryPage/Banner/Container").transform.GetChild(1).Find("_btn").GetComponent<Button>().onClick.Invoke();
        Do("wait 1");
        Assert.False(Said("/page/banner2"));
        PickShape(true);
        Assert.True(Said("/page/banner2"));
    }

    [Fact]
    public void AboutUsOpensTheAgreementAndPrivacyPagesAndCopiesContacts()
    {
        OpenParentCentre();
        Do("click " + Centre + "Tabs/Tab4", "click " + Centre + "AboutUsPage/_btnAgreement", "click " + Centre + "AboutUsPage/_btnPrivacy");
        Do("click " + Centre + "AboutUsPage/_btnPhone", "click " + Centre + "AboutUsPage/_btnMoreAPP");
        Assert.True(Said("ShowWebView " + ProxyNetData.Instance.GetAgreementUrl() + "  3"));
        Assert.True(Said("ShowWebView " + ProxyNetData.Instance.GetPrivacyUrl() + "  3"));
        Assert.True(Said("[Android] CopyTextToClipboard 400 000 0000"));
        Assert.True(Said("/page/more More apps"));
    }

    [Fact]
    public void FeedbackOfThreeCharactersOrMoreIsMailedToTheSmtpSink()
    {
        string sink = Path.Combine(Path.GetTempPath(), "smtp-sink", "new");
        // A new Guid makes the text unique, so the test finds its own mail among older ones in the
        // sink; a first entry of two characters is refused with a toast.
        string text = "声音太小了 " + Guid.NewGuid().ToString("N");
        OpenParentCentre();
        Do("click " + Centre + "Tabs/Tab5", "type " + Centre + "FeedBackPage/_inputEmail 好的", "click " + Centre + "FeedBackPage/_btnSubmit");
        Assert.True(Said("[Android] MakeToast 请输入3-100字哦！"));

        Do("type " + Centre + "FeedBackPage/_inputEmail " + text, "click " + Centre + "FeedBackPage/_btnSubmit", "wait 1.1");
        // Polls up to 100 times, 50 ms apart, pumping a frame each time, because the mail is sent
        // in the background.
        for (int i = 0; i < 100 && !Said("提交成功"); i++)
        {
            Thread.Sleep(50);
            EngineHost.Frame();
        }
        Assert.True(Said("[Android] MakeToast 提交成功,感谢你的反馈！"));
        Assert.Contains(Directory.GetFiles(sink), mail =>
        {
            // The body follows the first blank line and is UTF-8 in base64 split across lines, so
            // line breaks are removed before decoding.
            string body = File.ReadAllText(mail).Split("\n\n", 2)[1];
            return Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", "").Replace("\r", ""))).Contains("反馈：" + text);
        });
    }
}
