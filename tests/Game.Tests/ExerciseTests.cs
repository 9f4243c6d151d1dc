/*
 * Drives the exercise mode end to end through host commands. OpenChooser boots signed in or as a
 * guest, writes one prefab and Lua script into bundle folders g101 and g102, and opens the
 * chooser. Each test then taps chooser cells by index under the scroller container, so the
 * assertions depend on the chooser's row order. Answers go through the prefab's Right and Wrong
 * buttons, and the tests check the HUD, the game-over view and what the server holds for the
 * player. The script's counters are set back to their start values only in Begin, which is why a
 * restarted game shows a score of 0 again.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

public class ExerciseTests : GameTest
{
    private const string Cell = "UIRoot/UIExerciseChoose/_scroller/Mask/Container/";
    private const string Game = "[Game]/GameManager/GameController/ExerciseGame/";
    private const string Hud = "UIRoot/UIExerciseGame/_infoPannel/";
    private const string Over = "UIRoot/UIExerciseGameOver/";

    // The content a run supplies for an exercise game: a prefab with two answer buttons and the in-game score, HP
    // and topic displays, and its Lua script (five questions; right +10 points, wrong -1 of 3 lives).
    private const string GamePrefab = @"{ ""components"": { ""ExerciseGame"": {} }, ""children"": [
        { ""name"": ""Right"", ""components"": { ""GameClickResponser"": { ""_btn"": ""Right"" } } },
        { ""name"": ""Wrong"", ""components"": { ""GameClickResponser"": { ""_btn"": ""Wrong"" } } },
        { ""name"": ""Score"", ""components"": { ""ScoreDisplayer"": {} } }, { ""name"": ""HP"", ""components"": { ""HPDisplayer"": {} } },
        { ""name"": ""Topic"", ""components"": { ""TopicProgress"": {} } } ] }";
    /// <summary>
    /// Start looks up GameClickResponser in the component's own assembly and binds each button's
    /// click callback to Answer. Answer ends the game once hp reaches 0 or after topic 5 is
    /// answered, and it passes only if hp is still above 0. For example, right then wrong gives
    /// score 10, hp 2 and topic 3.
    /// </summary>
    private const string GameScript = @"
local topic, score, hp, right, wrong
function Start()
    local click = self:GetType().Assembly:GetType('GameClickResponser')
    self.transform:Find('Right'):GetComponent(click):SetClickCallback(function() Answer(true) end)
    self.transform:Find('Wrong'):GetComponent(click):SetClickCallback(function() Answer(false) end)
end
function Begin(intent) topic, score, hp, right, wrong = 1, 0, 3, 0, 0 end
function StartGame()
    self:ShowOrHideUIGameInfo(true)
    self:OnScoreChange(score)
    self:OnHPChange(hp)
    self:SwitchTopic(topic, 5)
    self.HandleAble = true
end
function Answer(ok)
    if ok then right = right + 1; score = score + 10; self:OnScoreChange(score)
    else wrong = wrong + 1; hp = hp - 1; self:OnHPChange(hp) end
    if hp > 0 and topic < 5 then topic = topic + 1; self:SwitchTopic(topic, 5); return end
    local r = self:GetResultDataTemplate()
    r.TotalTopicCount, r.RightTopicCount, r.WrongTopicCount, r.Score, r.IsPass = right + wrong, right, wrong, score, hp > 0
    self:OnGameFinish(r)
end";

    /// <summary>Signs in (or goes on as a guest), supplies games 101 and 102 as bundle folders and opens the chooser.</summary>
    private void OpenChooser(bool guest = false)
    {
        // A guest boot goes through the guest prompt, while the default signs in at the login
        // prompt, so Player has a server record to find.
        if (guest)
        {
            BootToMainMenu();
        }
        else
        {
            SignInAtBoot();
        }
        Do("click UIRoot/UITipAd/CloseAdBtn", "wait 1");
        // The bundle folders are filled after boot and before the exercise button is pressed.
        foreach (string bundle in new[] { "g101", "g102" })
        {
            string dir = GameBundleFolder(bundle);
            File.WriteAllText(Path.Combine(dir, "ExerciseGame.prefab"), GamePrefab);
            File.WriteAllText(Path.Combine(dir, "ExerciseGame.lua.txt"), GameScript);
        }
        Do("click UIRoot/UIMainMenu/_btnExercise", "wait 3");
    }

    /// <summary>Taps an exercise and presses the start window's button.</summary>
    private static void Play(int cell)
    {
        // The waits let the start window open, then let the game start before the first answer.
        Do("click " + Cell + cell + "/_btn", "wait 3", "click UIRoot/UITipWindow/Normal/BtnOK", "wait 1");
    }

    /// <summary>
    /// Clicks come with no waits between them, and the tests read the HUD right after the clicks
    /// return.
    /// </summary>
    private static void Answer(params bool[] answers)
    {
        foreach (bool right in answers)
        {
            Do("click " + Game + (right ? "Right" : "Wrong"));
        }
    }

    /// <summary>
    /// Looks up the server's record for the current user by PAuth, so it is used only after a
    /// sign-in.
    /// </summary>
    private GameServerStandIn.User Player
    {
        get { return Server.FindUserByPauth(ProxyPlayer.Instance.CurrentUserInfo.PAuth); }
    }

    [Fact]
    public void ChooserListsExercisesInIndexOrderAndALockedOneLeadsToTheUpgradeDialog()
    {
        OpenChooser();
        // Rows come back in index order, so the third name sits in cell 2.
        Assert.Equal(new[] { "数数练习", "图形练习", "方位练习" }, new[] { 0, 1, 2 }.Select(i => TextAt(Cell + i + "/_name")));
        Assert.False(Shown(Cell + "0/_lockObj"));
        Assert.True(Shown(Cell + "1/_lockObj"));
        Assert.True(Shown(Cell + "1/_markObj"));
        Assert.False(Shown(Cell + "3/_titleObj"));

        // Tapping locked cell 1 as a signed-in player who has not paid opens the upgrade dialog,
        // clears the cell's mark and loads no game.
        Do("click " + Cell + "1/_btn", "wait 2");

        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.UpgradeDialog));
        Assert.False(Shown(Cell + "1/_markObj"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.ExerciseGame));
    }

    [Fact]
    public void AWinMovesScoreAndHpThenShowsTheCoinsWonAndPlaysAgain()
    {
        OpenChooser();
        Do("click " + Cell + "0/_btn", "wait 3");
        Assert.Contains("10以内的数数", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
        Do("click UIRoot/UITipWindow/Normal/BtnOK", "wait 1");

        // Right then wrong gives score 10, topic 3 of 5, and hp 2, so the HP2 icon shows the gone
        // sprite. The in-game Score display mirrors the HUD.
        Answer(true, false);
        Assert.Equal("10", TextAt(Hud + "_txtScore"));
        Assert.Equal("题目：3/5", TextAt(Hud + "_txtTopic"));
        Assert.Equal("UI_ExerciseHPGone", EngineHost.Find(Hud + "HP2").GetComponent<Image>().sprite.name);
        Assert.Equal("10", TextAt(Game + "Score/_txtScore"));
        // Three more right answers reach topic 5 and finish with right 4, wrong 1 and score 40.
        // Because hp is 2, IsPass is true.
        Answer(true, true, true);
        Do("wait 3");

        Assert.Equal("40", TextAt(Over + "_winAnima/_txtWinScore"));
        Assert.Equal("10", TextAt(Over + "_coinDisplayer/_txtCount"));
        // The pass pays 10 coins, and the server stores 40 as the challenge score under key "1".
        Assert.Equal(10, Player.Coins);
        Assert.Equal(40, Player.Challenge["1"].Score);
        // Restart goes back through the start window instead of straight into play.
        Do("click " + Over + "_winAnima/_btnWinRestart", "wait 3");
        Assert.Equal("练习知识点", TextAt("UIRoot/UITipWindow/Normal/TxtTitle"));
    }

    [Fact]
    public void ALossShowsTheLoseViewWithoutCoinsAndGoesBackToTheChooser()
    {
        OpenChooser();
        Play(0);
        // Wrong, right, wrong, wrong gives hp 2, score 10, hp 1, then hp 0, which ends at topic 4
        // with IsPass false and score 10.
        Answer(false, true, false, false);
        Do("wait 2");

        Assert.False(Shown(Over + "_winAnima"));
        Assert.Equal("10", TextAt(Over + "_loseAnima/_txtLoseScore"));
        Assert.Equal(0, Player.Coins);
        Do("click " + Over + "_btnBack", "wait 3");
        Assert.True(Shown(Cell + "0/_name"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.ExerciseGame));
    }

    [Fact]
    public void PauseContinuesRestartsAfterThePurchaseCheckAndQuits()
    {
        OpenChooser();
        Play(0);
        Answer(true);
        // Pressing back opens the pause screen and stops time, so Time.timeScale reads 0.
        Do("click UIRoot/UIExerciseGame/_btnBack", "wait 1");
        Assert.Equal(0f, Time.timeScale);
        Do("click UIRoot/UIGamePause/_btnContinue", "wait 1");
        Answer(true);
        Assert.Equal("20", TextAt(Hud + "_txtScore"));

        // Earlier steps may already have logged the purchase check, so the count is taken first
        // and must grow by exactly one on restart.
        int checks = Log.Count(l => l.StartsWith("检查购买权限回调"));
        Do("click UIRoot/UIExerciseGame/_btnBack", "wait 1", "click UIRoot/UIGamePause/_btnRestart", "wait 3");
        Assert.Equal(checks + 1, Log.Count(l => l.StartsWith("检查购买权限回调")));
        Do("click UIRoot/UITipWindow/Normal/BtnOK", "wait 1");
        // Restart calls Begin again, which puts the score back to 0.
        Assert.Equal("0", TextAt(Hud + "_txtScore"));

        Do("click UIRoot/UIExerciseGame/_btnBack", "wait 1", "click UIRoot/UIGamePause/_btnQuit", "wait 3");
        Assert.True(Shown(Cell + "0/_name"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.ExerciseGame));
        // Quitting mid-game leaves no challenge record on the server.
        Assert.False(Player.Challenge.ContainsKey("1"));
    }

    [Fact]
    public void AGuestOpeningALockedExerciseGetsTheLoginTipAndNoPurchaseCheck()
    {
        OpenChooser(true);
        // A guest tapping locked cell 1 gets a login tip, with no upgrade dialog and no
        // purchase-check log line.
        Do("click " + Cell + "1/_btn", "wait 1");

        Assert.Equal("登录提示", TextAt("UIRoot/UITipWindow/Normal/TxtTitle"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.UpgradeDialog));
        Assert.DoesNotContain(Log, l => l.StartsWith("检查购买权限回调"));
    }

    [Fact]
    public void APaidPlayerPlaysALockedExercise()
    {
        OpenChooser();
        // Marking the player as paid after the chooser is open is enough for locked cell 1 to
        // reach its start window.
        Server.MarkUserPaid(Player.Uid);
        Do("click " + Cell + "1/_btn", "wait 3");

        Assert.Contains("认识平面图形", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.UpgradeDialog));
    }

    [Fact]
    public void TapsThatStayOnTheChooserToastWhy()
    {
        OpenChooser();
        // Cell 2 stays on the chooser and raises a toast through the Android device.
        Do("click " + Cell + "2/_btn");
        Assert.Equal("[Android] MakeToast 正在努力开发中~", AndroidDevice.Lines.Last());

        // With network type 0, tapping a playable cell toasts a connection failure and leaves the
        // chooser open.
        AndroidDevice.NetworkType = 0;
        Do("wait 1", "click " + Cell + "0/_btn");
        Assert.Equal("[Android] MakeToast 网络连接失败，请重试", AndroidDevice.Lines.Last());
        Assert.True(Shown(Cell + "0/_name"));
    }

    [Fact]
    public void ACancelledGameDownloadLeavesTheChooserUsable()
    {
        OpenChooser();
        // Deleting the g101 folder that OpenChooser filled makes the game unavailable locally, so
        // tapping it brings up a prompt whose Cancel must leave no game started.
        Directory.Delete(Path.Combine(DataDir, "Android", "games", "g101"), true);
        Do("device network 1", "click " + Cell + "0/_btn", "wait 2", "click UIRoot/UITipWindow/Normal/BtnCancel", "wait 1");
        Assert.False(GameController.Instance.IsGameStarted);

        // After the cancel, the chooser still reacts to taps: locked cell 1 opens the upgrade
        // dialog.
        Do("device network 2", "click " + Cell + "1/_btn", "wait 2");
        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.UpgradeDialog));
    }

    [Fact]
    public void AFinishOfflineOffersARetryThatSavesOnceBackOnline()
    {
        OpenChooser();
        Play(0);
        // Going offline after the game starts lets five right answers finish the game (score 50,
        // topic 5) while the result cannot be sent.
        AndroidDevice.NetworkType = 0;
        Do("wait 1");
        Answer(true, true, true, true, true);
        Assert.StartsWith("没有网络了", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));

        AndroidDevice.NetworkType = 2;
        // Back online, OK retries the save, and then both the win view and the server show 50.
        Do("wait 1", "click UIRoot/UITipWindow/Normal/BtnOK", "wait 3");
        Assert.Equal("50", TextAt(Over + "_winAnima/_txtWinScore"));
        Assert.Equal(50, Player.Challenge["1"].Score);
    }
}
