/*
 * Drives the running game through scripted clicks and waits to check the task board, level
 * rewards, the head-dress store and the level-up notice, asserting on both the shown UI and the
 * server's stored user record. Each test first reaches a known state through SignIn or
 * BootToMainMenu and usually Play, which posts lesson and challenge results and reloads the
 * profile. After that, commands run in order through Do, and the waits between them give screens
 * and requests time to finish. Every signed-in assertion reads user "10001" from Server.State, so
 * these tests expect that to be the signed-in account.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

public class RewardTests : GameTest
{
    /// <summary>
    /// Task rows are clones of one prefab and so share a name. A test appends a row number after
    /// the # to address a single row, for example Rows + "1/_btnGet".
    /// </summary>
    private const string Rows = "UIRoot/UITask/_taskContent/_taskParent/_taskItemPrefab(Clone)#";
    /// <summary>
    /// Level reward items are children of this container and are named by index from 0, so Levels +
    /// "2/_btnNotGet" is the third level's button.
    /// </summary>
    private const string Levels = "UIRoot/UILevelReward/_yScroller/Mask/Container/";

    [Fact]
    public void TaskBoardGivesAFinishedTasksRewardThenAllTheRestAtOnce()
    {
        SignIn();
        Play("1_1");
        Do("click UIRoot/UIMainMenu/_btnUserInfo", "wait 2");
        // One play is enough to finish the first two tasks, so both show a get button, while the
        // third task still shows a go button.
        Assert.True(Shown(Rows + "1/_btnGet") && Shown(Rows + "2/_btnGet") && Shown(Rows + "3/_btnGo"));
        Assert.Equal("Lv:1", TextAt("UIRoot/UITask/_expDisplayer/_txtLevel"));

        // Claiming one row's reward shows the coin award panel with that row's amount before
        // anything else is claimed.
        Do("click " + Rows + "1/_uiBtn", "wait 1");
        Assert.Equal("X10", TextAt("UIRoot/UITask/_coinAwardPanel/_coinAwardTxt"));
        // The first wait lets the single-reward panel finish before the get-all button is clicked.
        // The final wait lets the bulk claim reach the server.
        Do("wait 2", "click UIRoot/UITask/_taskContent/_getAllRewardBtn", "wait 3");

        Assert.True(Shown(Rows + "1/_btnAlreadyGet") && Shown(Rows + "2/_btnAlreadyGet"));
        // The client display and the server's stored balance must agree at 35: the 10 from the
        // single claim plus the remaining rewards paid out by get-all.
        Assert.Equal("35", TextAt("UIRoot/UITask/_coinDisplayer/_txtCount"));
        Assert.Equal(35, Server.State.Users["10001"].Coins);
    }

    [Theory]
    [InlineData(1, EUITYPE.TeachLevelChoose)]
    [InlineData(4, EUITYPE.HeadDress)]
    public void AnUnfinishedTaskLeadsToTheScreenItAsksFor(int row, EUITYPE screen)
    {
        SignIn();
        // No Play call happens here, so the clicked row is still unfinished, and its button leads
        // to another screen instead of granting a reward.
        Do("click UIRoot/UIMainMenu/_btnUserInfo", "wait 2", "click " + Rows + row + "/_uiBtn", "wait 2");
        Assert.NotNull(UIManager.Instance.GetLoadedUI(screen));
        // The task board must have been unloaded, not just hidden behind the new screen.
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.Task));
    }

    [Fact]
    public void AGuestIsAskedToSignInOnTheTaskBoard()
    {
        BootToMainMenu();
        // A guest has no sign-in step, so the home pop-up is closed here before the main menu's
        // user-info button can be reached.
        Do("click UIRoot/UITipAd/CloseAdBtn", "click UIRoot/UIMainMenu/_btnUserInfo", "wait 2");
        Assert.True(Shown("UIRoot/UITask/_noLoginContent/_toLoginBtn"));
        // Searches the whole UITask subtree, which also covers hidden children, to make sure a
        // guest's board never creates the get-all button.
        Assert.DoesNotContain(EngineHost.Find("UIRoot/UITask").GetComponentsInChildren<UIButton>(), b => b.name == "_getAllRewardBtn");
        Do("click UIRoot/UITask/_headBtn");
        Assert.Equal("登录提示", TextAt("UIRoot/UITipWindow/Normal/TxtTitle"));
    }

    [Fact]
    public void LevelRewardsGiveTheCoinsAndTheHeadDressOfTheUserLevelTable()
    {
        SignIn();
        // Three plays reach user level 2, so rewards for levels 1 and 2 are claimable and level 3
        // is not, as the next assertion checks.
        Play("1_1", "1_2", "2_1");
        Do("click UIRoot/UIMainMenu/_btnUserInfo", "wait 2", "click UIRoot/UITask/_levelRewardBtn", "wait 2");
        Assert.True(Shown(Levels + "0/_btnGet") && Shown(Levels + "1/_btnGet") && Shown(Levels + "2/_btnNotGet"));
        Assert.Equal("25", TextAt("UIRoot/UILevelReward/_coinDisplayer/_txtCount"));

        // The guide overlay's button claims the first reward and shows its coins. The coins then
        // go from 25 to 35, the total checked below.
        Do("click UIRoot/UILevelReward/_guide/_guideItem/_btn", "wait 1");
        Assert.Equal("X10", TextAt("UIRoot/UILevelReward/_coinAwardPanel/_rewardCoinTxt"));
        Do("wait 2", "click " + Levels + "1/_btn", "wait 1");
        // The level-2 reward is a head dress, so its panel shows the sprite for head dress 4
        // instead of a coin amount.
        Assert.Equal("HeadDress4", SpriteAt("UIRoot/UILevelReward/_levelRewardItemPanel/_awardImg"));
        Do("click UIRoot/UILevelReward/_levelRewardItemPanel/_okBtn", "wait 2");

        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.HeadDress));
        // The server records the taken rewards by level number (1 and 2), while the UI items are
        // indexed from 0.
        Assert.Equal(new[] { 1, 2 }, Server.State.Users["10001"].LevelRewardsTaken);
        Assert.Contains("4", Server.State.Users["10001"].HeadDresses);
        Assert.Equal(35, Server.State.Users["10001"].Coins);
    }

    [Theory]
    [InlineData(0, "已领取")]
    [InlineData(2, "等级不够哦，快去学习吧")]
    public void ALevelRewardTakenOrNotReachedIsRefusedWithoutARequest(int row, string toast)
    {
        SignIn();
        Play("1_1");
        Do("click UIRoot/UIMainMenu/_btnUserInfo", "wait 2", "click UIRoot/UITask/_levelRewardBtn", "wait 2");
        // Claims the first reward through the guide, so row 0 is already taken and row 2 is still
        // beyond the user's level.
        Do("click UIRoot/UILevelReward/_guide/_guideItem/_btn", "wait 3");
        // The balance is captured after that claim so the refused click can be checked for not
        // changing it.
        int coins = Server.State.Users["10001"].Coins;

        Do("click " + Levels + row + "/_btn", "wait 1");
        // A refusal only shows an Android toast, and the unchanged server balance shows that no
        // claim request was sent.
        Assert.Contains("[Android] MakeToast " + toast, AndroidDevice.Lines);
        Assert.Equal(coins, Server.State.Users["10001"].Coins);
    }

    [Fact]
    public void ABoughtHeadDressIsWornOnEveryHead()
    {
        SignIn();
        Play("1_1", "1_2");
        // Sets the HeadDressGuide preference before the head-dress screen is opened, as the other
        // purchase test also does.
        PlayerPrefs.SetInt("HeadDressGuide", 1);
        Do("click UIRoot/UIMainMenu/_btnUserInfo", "wait 2", "click UIRoot/UITask/_headBtn", "wait 2");
        // Selects the first store item, confirms it, then confirms the purchase window. All three
        // clicks run in one batch with no wait between them.
        Do("click UIRoot/UIHeadDress/HeadDressStoreView/Mask/Container/0/_btn", "click UIRoot/UIHeadDress/_okBtn",
            "click UIRoot/UIHeadDress/HeadDressStoreView/_buyHeadDressWindow/_okBtn", "wait 2");

        // The purchased item becomes the worn head dress on the server, and it is drawn both on
        // this screen and, after two returns, on the main menu's head.
        Assert.Equal("2", Server.State.Users["10001"].HeadDress);
        Assert.Equal(0, Server.State.Users["10001"].Coins);
        Assert.True(Shown("UIRoot/UIHeadDress/HeadDressStoreView/Mask/Container/0/_haveBuy"));
        Assert.Equal("headdress_2", SpriteAt("UIRoot/UIHeadDress/_headDisplayer/_headDressImg"));
        Do("click UIRoot/UIHeadDress/_returnBtn", "wait 2", "click UIRoot/UITask/_returnBtn", "wait 2");
        Assert.Equal("headdress_2", SpriteAt("UIRoot/UIMainMenu/_headDisplayer/_headDressImg"));
    }

    [Fact]
    public void BuyingWithoutEnoughCoinsSendsNothingAndOffersLessons()
    {
        SignIn();
        // No Play call is made, so the user has no coins for the first store item.
        PlayerPrefs.SetInt("HeadDressGuide", 1);
        Do("click UIRoot/UIMainMenu/_btnUserInfo", "wait 2", "click UIRoot/UITask/_headBtn", "wait 2");
        Do("click UIRoot/UIHeadDress/HeadDressStoreView/Mask/Container/0/_btn", "click UIRoot/UIHeadDress/_okBtn",
            "click UIRoot/UIHeadDress/HeadDressStoreView/_buyHeadDressWindow/_okBtn");

        // Without enough coins, the purchase window's OK button is relabelled and the owned list
        // still holds only head dress "1", so no purchase was recorded.
        Assert.Equal("去学习", TextAt("UIRoot/UIHeadDress/HeadDressStoreView/_buyHeadDressWindow/_okBtnTxt"));
        Assert.Equal(new[] { "1" }, Server.State.Users["10001"].HeadDresses);
        // Clicking the relabelled button opens lesson selection instead of buying.
        Do("click UIRoot/UIHeadDress/HeadDressStoreView/_buyHeadDressWindow/_okBtn", "wait 2");
        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.TeachLevelChoose));
    }

    [Fact]
    public void TheLevelUpNoticeLeadsToTheLevelRewards()
    {
        SignIn();
        Play("1_1", "1_2", "2_1");
        // The close callback is empty because this test only follows the notice's reward button.
        OpenLevelUp(2, delegate { });
        Assert.Equal("Lv:2", TextAt("UIRoot/UILevelUp/_txtLevel"));
        Assert.Equal("UI_Grade_2", SpriteAt("UIRoot/UILevelUp/_gradeIcon"));

        Do("click UIRoot/UILevelUp/_btnGetAward", "wait 2");
        // The reward button closes the notice before the level-reward screen opens.
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.LevelUp));
        Assert.True(Shown(Levels + "0/_btnGet") && Shown(Levels + "1/_btnGet"));
        // Closing the level-reward screen after claiming leads to lesson selection, not back to
        // the notice.
        Do("click UIRoot/UILevelReward/_guide/_guideItem/_btn", "wait 3", "click UIRoot/UILevelReward/_returnBtn", "wait 2");
        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.TeachLevelChoose));
    }

    [Fact]
    public void AGuestsLevelUpNoticeClosesAndAsksToSignIn()
    {
        BootToMainMenu();
        bool closed = false;
        // The callback sets a flag so the test can prove the notice ran it when a guest pressed
        // the reward button.
        OpenLevelUp(1, () => closed = true);
        Do("click UIRoot/UILevelUp/_btnGetAward", "wait 1");
        Assert.True(closed);
        // A guest gets a sign-in tip in place of the level-reward screen.
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.LevelReward));
        Assert.Equal("请先登录", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
    }

    /// <summary>Signs in at the boot's login prompt and closes the home pop-up: a logged-in player on the main menu.</summary>
    private void SignIn()
    {
        SignInAtBoot();
        // After sign-in at boot, the home pop-up ad covers the main menu, so every signed-in test
        // closes it first.
        Do("click UIRoot/UITipAd/CloseAdBtn");
    }

    /// <summary>
    /// What finished lessons and a passed challenge send (the game's own calls), then the profile read back.
    /// </summary>
    private static void Play(params string[] levels)
    {
        // Every upload is made with the signed-in user's PAuth, so SignIn must run before Play.
        string pauth = ProxyPlayer.Instance.CurrentUserInfo.PAuth;
        foreach (string level in levels)
        {
            // Posts one finished lesson per level name, using the same client upload calls the
            // game makes. Each level name such as "1_1" is passed through unchanged.
            ProxyNetData.Instance.UploadSingleTeachArchive(pauth, "1", "1", 1, level, 3, "1700000000", 0, null);
        }
        // One challenge result is posted after the lessons, whatever number of levels was given.
        ProxyNetData.Instance.UploadSingleExerciseArchive(pauth, "1", 5, true, 80, "1700000000", null);
        // The wait gives the uploads time to finish before the profile is read back. The second
        // wait lets the refreshed profile arrive before the caller asserts on it.
        Do("wait 1");
        ProxyPlayer.Instance.GetUserInfoFromServer();
        Do("wait 1");
    }

    /// <summary>Opens the level-up notice as a finished lesson does.</summary>
    private static void OpenLevelUp(int level, Callback closeCallback)
    {
        // Builds the same intent a finished lesson sends: the level to display and the callback
        // the notice runs when it closes.
        var intent = new UIIntent(EUITYPE.LevelUp);
        intent.PutExtra("level", level);
        intent.PutExtra("closeCallback", closeCallback);
        UIManager.Instance.OpenUI(intent);
        // Waits so the notice has opened before the caller reads its text or clicks it.
        Do("wait 1.1");
    }

    private static string SpriteAt(string path)
    {
        // Returns the name of the sprite on the Image at the path. The tests compare it with
        // expected asset names such as "HeadDress4".
        return EngineHost.Find(path).GetComponent<Image>().sprite.name;
    }
}
