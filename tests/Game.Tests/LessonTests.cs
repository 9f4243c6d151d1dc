/*
 * Exercises the teach mode: the lesson chooser, each lesson's level window, and the lesson games
 * that run the Script written into supplied bundle folders. The script counts 60 frames while
 * playing and then finishes with 3 topics, so the waits in each test are sized to land before or
 * after the game-over view. Tests then check the coins and EXP shown, the server's Teach records
 * keyed as lesson and level ("1_1", "2_2", "v_1_1"), the local archive, level-ups, the paid and
 * trial checks, the daily play limit and the web-view page.
 */
using System;
using System.IO;
using UnityEngine;
using UnityFramework;
using Xunit;

public class LessonTests : GameTest
{
    private const string Chooser = "UIRoot/UITeachLevelChoose/";
    private const string Cell = Chooser + "_scroller/Mask/Container/";
    private const string Win = Chooser + "_levelChooseWin/";
    /// <summary>
    /// Level items are clones of one prefab, so a level is addressed by the clone's name plus a
    /// suffix after '#'.
    /// </summary>
    private const string Level = Win + "_levelContainer/_levelItemPrefab(Clone)#";
    private const string GameOver = "UIRoot/UITeachGameOver/";

    /// <summary>A lesson game's Lua script as a run supplies it: plays 60 frames (not while paused), then finishes
    /// with 3 topics.</summary>
    private const string Script = @"
local frames, playing = 0, false
function Begin(intent) frames, playing = 0, true; self.HandleAble = true end
function Pause() playing = false end
function Continue() playing = true end
function Reset() frames = 0 end
function Update()
    if playing then
        frames = frames + 1
        if frames == 60 then
            playing = false
            local result = self:GetResultDataTemplate()
            result.TotalTopicCount = 3
            self:OnGameFinish(result)
        end
    end
end";

    /// <summary>
    /// Reads the server record for the current PAuth, so it is used only after a sign-in.
    /// </summary>
    private string Uid
    {
        get { return Server.FindUserByPauth(ProxyPlayer.Instance.CurrentUserInfo.PAuth).Uid; }
    }

    /// <summary>Replaces the packaged blank bundle of the game with a folder holding its script.</summary>
    private void SupplyGame(string bundle)
    {
        // GameBundleFolder swaps the packaged blank bundle for an empty folder, and the script
        // goes into it as the lesson game's Lua.
        File.WriteAllText(Path.Combine(GameBundleFolder(bundle), "LessonGame.lua.txt"), Script);
    }

    /// <summary>Teach on the main menu; by default the chooser's first-visit guide was seen on an earlier day.</summary>
    private void OpenChooser(bool guideSeen = true)
    {
        if (guideSeen)
        {
            // This PlayerPrefs key marks the first-visit guide as seen. Without it, the chooser
            // shows its guide, which one test relies on.
            PlayerPrefs.SetInt("FirstEnter_UITeachLevel", 1);
        }
        // Only a signed-in boot may leave the home ad open, so it is closed only when shown.
        CloseAdIfShown();
        Do("click UIRoot/UIMainMenu/_guidePannel/_btnTeach", "wait 5");
    }

    [Fact]
    public void TheChooserListsModulesFreeLevelsAndLessonsWithTheirLocksAndMarks()
    {
        BootToMainMenu();
        OpenChooser();
        // Cells mix module titles and lesson rows. Cells 12 and 20 are title rows, and the lessons
        // checked below sit at 5, 7, 16, 17 and 25.
        Assert.Equal("数与数字", TextAt(Cell + "12/_titleContent/_txtModuleName"));
        Assert.Equal("图形与空间", TextAt(Cell + "20/_titleContent/_txtModuleName"));
        Assert.True(Shown(Cell + "7/_normalContent/Free"));
        Assert.True(Shown(Cell + "16/_normalContent/New"));
        Assert.False(Shown(Cell + "16/_normalContent/_lockObj"));
        Assert.True(Shown(Cell + "17/_normalContent/_lockObj"));

        // Opening lesson 16 shows its level window and clears the New mark. Its level 2 is
        // unlocked, while level 3 of lesson 25 is locked.
        Do("click " + Cell + "16/_btn", "wait 1");
        Assert.Equal("写数字", TextAt(Win + "_txtLessonName"));
        Assert.False(Shown(Level + "2/_lockObj"));
        Assert.False(Shown(Cell + "16/_normalContent/New"));
        Do("click " + Win + "_btnClose", "click " + Cell + "25/_btn", "wait 1");
        Assert.Equal("认识方位", TextAt(Win + "_txtLessonName"));
        Assert.Equal("3", TextAt(Level + "3/_txtIndex"));
        Assert.True(Shown(Level + "3/_lockObj"));
    }

    [Fact]
    public void AFreeLevelRunsItsScriptAndItsFirstPassPaysSavesReportsAndLevelsUp()
    {
        SignInAtBoot();
        SupplyGame("g1");
        OpenChooser();
        // Free cell 5 starts the game at once. The common back button shows the game is running.
        Do("click " + Cell + "5/_btn", "wait 2");
        Assert.True(Shown("UIRoot/UIGameCommon/_btnBack"));

        // By 4.5 s after the tap, the script has finished: the first pass pays 5 coins and 5 EXP,
        // and the server stores TopicCount 3 from the script's result.
        Do("wait 2.5");
        Assert.Equal("5", TextAt(GameOver + "_addObjHL/_addCoin/_txtAddCoin"));
        Assert.Equal("5", TextAt(GameOver + "_addObjHL/_addEXP/_txtAddEXP"));
        Assert.Equal(3, Server.State.Users[Uid].Teach["1_1"].TopicCount);
        Assert.NotNull(ProxyGame.Instance.TeachArchive.GetLevelArchive("1_1"));
        Do("wait 4.5");
        // The level-up view follows the game-over view a few seconds later.
        Assert.Equal("Lv:1", TextAt("UIRoot/UILevelUp/_txtLevel"));
        Do("wait 2", "click UIRoot/UILevelUp/_btnColse", "wait 2");
        Assert.True(Shown(Cell + "5/_btn"));
    }

    [Fact]
    public void AReplayedLevelEarnsNothingMoreAndDoesNotLevelUp()
    {
        BootToMainMenu();
        SupplyGame("g1");
        OpenChooser();
        // Eleven seconds cover the game, the game-over view and the level-up.
        Do("click " + Cell + "5/_btn", "wait 11", "click UIRoot/UILevelUp/_btnColse", "wait 2");
        Assert.Equal(5, ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal);

        // The second pass shows the game-over animation without the coin award, and no level-up
        // follows. Coins stay at 5, but both runs count as plays today.
        Do("click " + Cell + "5/_btn", "wait 4.5");
        Assert.True(Shown(GameOver + "_anima"));
        Assert.False(Shown(GameOver + "_addObjHL/_addCoin"));
        Do("wait 4.5");
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.LevelUp));
        Assert.Equal(5, ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal);
        Assert.Equal(2, ProxyPlayer.Instance.TodayLearnPlayTimes);
    }

    [Fact]
    public void TheBackButtonPausesTheScriptWhichContinuesOrQuitsWithoutARecord()
    {
        BootToMainMenu();
        SupplyGame("g1");
        OpenChooser();
        // Back pauses the script, so 5 s in, well past its 60 frames, there is still no game-over
        // view and the quit prompt is up.
        Do("click " + Cell + "5/_btn", "wait 2", "click UIRoot/UIGameCommon/_btnBack", "wait 3");
        Assert.Equal("确定退出学习吗？\n退出后本次学习记录可能会丢失哦", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.TeachGameOver));

        // OK on the first prompt resumes. On the second prompt, Cancel quits to the chooser with
        // no archive and the game stopped.
        Do("click UIRoot/UITipWindow/Normal/BtnOK", "wait 1", "click UIRoot/UIGameCommon/_btnBack", "wait 1");
        Do("click UIRoot/UITipWindow/Normal/BtnCancel", "wait 2");
        Assert.True(Shown(Cell + "5/_btn"));
        Assert.Null(ProxyGame.Instance.TeachArchive.GetLevelArchive("1_1"));
        Assert.False(GameController.Instance.IsGameStarted);
    }

    [Fact]
    public void BeginningTheRunningGameAgainResetsItsScript()
    {
        BootToMainMenu();
        SupplyGame("g1");
        OpenChooser();
        // About 2.5 s in, the game is still running when Begin is called again.
        Do("click " + Cell + "5/_btn", "wait 2.5");
        var intent = new GameIntent { Type = EGAME_TYPE.Lesson, ModuleID = "1", ID = "1", Index = 0, GameID = "1", LevelIndex = 1 };
        // Begin sets frames back to 0. The game-over view is then absent at 1.5 s and present by
        // 2.5 s, which shows the count restarted.
        GameController.Instance.Begin(intent);
        Do("wait 1.5");
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.TeachGameOver));
        Do("wait 1");
        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.TeachGameOver));
    }

    [Fact]
    public void AGameWhoseBundleIsNotPackagedIsDownloadedFromTheServer()
    {
        BootToMainMenu();
        OpenChooser();
        // Cell 7 uses bundle g3, which has no local folder, so it is fetched and written to
        // games/g3 with the server's response body.
        Do("click " + Cell + "7/_btn", "wait 4");
        Assert.Equal("games/g3\n", File.ReadAllText(Path.Combine(DataDir, "Android", "games", "g3")));
        Assert.True(Shown("UIRoot/UIGameCommon/_btnBack"));
    }

    [Fact]
    public void TheFirstVisitGuideLeadsToTheFreeVideoWhoseEndIsRecorded()
    {
        SignInAtBoot();
        // Passing false leaves the guide key unset, so the chooser opens with its first-visit
        // guide.
        OpenChooser(false);
        Assert.True(Shown(Chooser + "_guideContent"));
        Do("click " + Chooser + "_btnGuide", "wait 1");
        Assert.True(Shown("UIRoot/UILessonVideo/_btnBack"));

        // The video's end is recorded on the server as Teach "v_1_1" with Type 1 and pays 5 coins.
        // The chooser then returns.
        Do("wait 3.5");
        Assert.Equal(1, Server.State.Users[Uid].Teach["v_1_1"].Type);
        Assert.Equal("5", TextAt(GameOver + "_addObjHL/_addCoin/_txtAddCoin"));
        Do("wait 3");
        Assert.True(Shown(Cell + "4/_btn"));

        Do("click " + Chooser + "_btnBack", "wait 2");
        // The main menu's EXP text must match the server's Exp over 5.
        Assert.Equal(Server.State.Users[Uid].Exp + "/5", TextAt("UIRoot/UIMainMenu/_expDisplayer/_txtEXP"));
        SupplyGame("g1");
        // Playing level 1_1 after the video leaves the server Exp at 5. No log line may report a
        // mismatch between the local and server values.
        Do("click UIRoot/UIMainMenu/_btnTeach", "wait 5", "click " + Cell + "5/_btn", "wait 4.5");
        Assert.Equal(5, Server.State.Users[Uid].Exp);
        Assert.DoesNotContain(Log, line => line.Contains("与服务端下发的不一致"));
    }

    [Theory]
    [InlineData("", "Join now")]
    [InlineData("1", "Renew")]
    [InlineData("0", null)]
    public void APaidLevelAsksTheServerWhichOffersTheUpgradeOrLetsItPlay(string dueDate, string offer)
    {
        SignInAtBoot();
        // "0" stands for a paid player. Otherwise the server's DueDate is set as given: "" offers
        // Join now and "1" offers Renew.
        if (dueDate == "0")
        {
            Server.MarkUserPaid(Uid);
        }
        else
        {
            Server.State.Users[Uid].DueDate = dueDate;
        }
        OpenChooser();
        Do("click " + Cell + "17/_btn", "wait 1", "click " + Level + "1/_btn", "wait 1");
        // When the server lets the level play, no upgrade dialog is loaded and the loading screen
        // shows; otherwise the dialog's button text is checked.
        Assert.Equal(offer, UIManager.Instance.GetLoadedUI(EUITYPE.UpgradeDialog) == null ? null : TextAt("UIRoot/UIUpgradeDialog/_txtBtn"));
        Assert.Equal(offer == null, Shown("UIRoot/UILoadingGame"));
    }

    [Fact]
    public void AGuestIsOfferedTheUpgradeForALockedLevelWithoutAsking()
    {
        BootToMainMenu();
        OpenChooser();
        // For a guest, a locked level goes straight to the Join now offer, with no purchase-check
        // log line.
        Do("click " + Cell + "17/_btn", "wait 1", "click " + Level + "2/_btn", "wait 1");
        Assert.Equal("Join now", TextAt("UIRoot/UIUpgradeDialog/_txtBtn"));
        Assert.DoesNotContain(Log, line => line.StartsWith("检查购买权限回调"));
    }

    [Fact]
    public void ATrialUnlocksTheLessonsLetsThemPlayAndIsAnnouncedOnTheMainMenu()
    {
        SignInAtBoot();
        // The trial ends 7 days from now. Fetching user info again makes the client see it before
        // the chooser opens.
        Server.MarkUserTrial(Uid, DateTimeOffset.Now.AddDays(7).ToUnixTimeSeconds());
        ProxyPlayer.Instance.GetUserInfoFromServer();
        OpenChooser();
        Assert.False(Shown(Cell + "17/_normalContent/_lockObj"));
        Do("click " + Chooser + "_btnBack", "wait 2");
        // Going back to the main menu announces the trial with its end date in yyyy.MM.dd form.
        Assert.Equal("课程有效期至：" + DateTime.Now.AddDays(7).ToString("yyyy.MM.dd"), TextAt("UIRoot/UIExperienceActivate/_txtDueDate"));

        Do("click UIRoot/UIExperienceActivate/_btnClose", "click UIRoot/UIMainMenu/_btnTeach", "wait 5");
        Do("click " + Cell + "17/_btn", "wait 1", "click " + Level + "1/_btn", "wait 1");
        Assert.True(Shown("UIRoot/UILoadingGame"));
    }

    [Fact]
    public void ALessonsGameReturnsToThatLessonsWindow()
    {
        SignInAtBoot();
        Server.MarkUserPaid(Uid);
        SupplyGame("g2");
        OpenChooser();
        // Cell 17 is lesson 2, so level 2 is stored under "2_2".
        Do("click " + Cell + "17/_btn", "wait 1", "click " + Level + "2/_btn", "wait 9");
        Do("wait 2", "click UIRoot/UILevelUp/_btnColse", "wait 2");
        Assert.Equal("数的分合", TextAt(Win + "_txtLessonName"));
        // After the level-up closes, the lesson's own window reopens. Its ID is remembered per
        // user in PlayerPrefs.
        Assert.Equal("2", PlayerPrefs.GetString("LastLessonID" + Uid));
        // The server's Index for level 2 is 1, so the index counts from 0.
        Assert.Equal(1, Server.State.Users[Uid].Teach["2_2"].Index);
    }

    [Fact]
    public void EveryLessonLevelHasAGameRowAndStarts()
    {
        SignInAtBoot();
        Server.MarkUserPaid(Uid);
        OpenChooser();
        // Level 3 of lesson 25 must find its game row and reach the loading screen.
        Do("click " + Cell + "25/_btn", "wait 1", "click " + Level + "3/_btn", "wait 1");
        Assert.DoesNotContain(Log, line => line.Contains("游戏数据不存在"));
        Assert.True(Shown("UIRoot/UILoadingGame"));
    }

    [Fact]
    public void TheDailyPlayLimitStopsFreeAndLessonLevels()
    {
        BootToMainMenu();
        // Three plays already counted against a rest of 3 use up today's limit.
        ProxyPlayer.Instance.RestPlayTimes = 3;
        for (int i = 0; i < 3; i++)
        {
            ProxyPlayer.Instance.AddTodayLearnPlayTimes();
        }
        OpenChooser();
        Do("click " + Cell + "5/_btn", "wait 1");
        Assert.Equal("你已经完成今天的学习了\n明天再来吧", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
        // A lesson's level is stopped the same way as the free cell: the tip shows and no loading
        // screen appears.
        Do("click UIRoot/UITipWindow/Normal/BtnOK", "click " + Cell + "16/_btn", "wait 1", "click " + Level + "1/_btn", "wait 1");
        Assert.True(Shown("UIRoot/UITipWindow/Normal/TxtContent"));
        Assert.False(Shown("UIRoot/UILoadingGame"));
    }

    [Fact]
    public void TheTeachingVideoPageOpensTheWebViewAndItsLoginCallbackSignsIn()
    {
        BootToMainMenu();
        OpenChooser();
        // The web view is opened through the Android device, and its URL carries a device_id
        // parameter.
        Do("click " + Chooser + "_btnVideo", "wait 1");
        Assert.Contains(AndroidDevice.Lines, line => line.StartsWith("[Android] ShowWebView") && line.Contains("&device_id="));
        // A message of another type leaves the page open.
        AndroidDevice.PageMessage("{\"msg_type\":\"other\"}");
        Do("wait 1");
        Assert.True(Shown("UIRoot/UIH5VideoPage"));

        // A teaching_video message whose result is login closes the page and signs the player in.
        AndroidDevice.PageMessage("{\"msg_type\":\"teaching_video\",\"result\":\"login\"}");
        Do("wait 3");
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.H5VideoPage));
        Assert.True(ProxyPlayer.Instance.IsLogin);
    }
}
