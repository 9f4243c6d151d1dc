using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

public class DevToolsTests : GameTest
{
    private const string Gm = "UIRoot/UIGM/";
    private const string Panel = "EditorGameTest/Panel/";

    // A test game: the GM's topic jump moves its topic (1 to 5; others are not its topics), Done ends it.
    private const string GamePrefab = @"{ ""components"": { ""ExerciseGame"": {} },
        ""children"": [ { ""name"": ""Done"", ""components"": { ""GameClickResponser"": { ""_btn"": ""Done"" } } } ] }";
    /// <summary>
    /// Start finds GameClickResponser through the game's own assembly and makes Done finish the
    /// game with the template result. StartGame opens topic 1 of 5 and enables input. GMGotoTopic
    /// ignores any index outside 1 to 5.
    /// </summary>
    private const string GameScript = @"
function Start()
    local click = self:GetType().Assembly:GetType('GameClickResponser')
    self.transform:Find('Done'):GetComponent(click):SetClickCallback(function() self:OnGameFinish(self:GetResultDataTemplate()) end)
end
function Begin(intent) end
function StartGame() self:SwitchTopic(1, 5); self.HandleAble = true end
function GMGotoTopic(i) if i >= 1 and i <= 5 then self:SwitchTopic(i, 5) end end";

    /// <summary>
    /// The server's record for the client's current token, so coin and purchase asserts check what
    /// the server stored.
    /// </summary>
    private GameServerStandIn.User Player
    {
        get { return Server.FindUserByPauth(ProxyPlayer.Instance.CurrentUserInfo.PAuth); }
    }

    /// <summary>Boots in the developer mode, signs in (or goes on as a guest) and opens the GM panel.</summary>
    private void OpenGm(bool guest = false)
    {
        // The GM button exists only in Develop mode, so both paths boot in that mode.
        if (guest)
        {
            BootToMainMenu(Client.ClientMode.Develop);
        }
        else
        {
            SignInAtBoot(Client.ClientMode.Develop);
        }
        CloseAdIfShown();
        Do("click UIRoot/UIMainMenu/_btnGm", "wait 1");
    }

    /// <summary>Replaces the packaged blank bundles of the exercise games with folders holding the test game.</summary>
    private void SupplyGames()
    {
        // Each call overwrites the prefab and script in both folders. It must run after the boot
        // or scene start and before a game is chosen.
        foreach (string bundle in new[] { "g101", "g102" })
        {
            string dir = GameBundleFolder(bundle);
            File.WriteAllText(Path.Combine(dir, "ExerciseGame.prefab"), GamePrefab);
            File.WriteAllText(Path.Combine(dir, "ExerciseGame.lua.txt"), GameScript);
        }
    }

    private static string LastDeviceLine
    {
        // Enumerable.Last throws on an empty list, so this is only read after some device line has
        // been written.
        get { return AndroidDevice.Lines.Last(); }
    }

    [Fact]
    public void GmPanelShowsThePlayerAndAddsCoinsThroughTheTestServerRequest()
    {
        // The starting experience is set on the server before sign-in, and the panel is expected
        // to show it together with grade 2.
        Server.State.StartExp = 20;
        OpenGm();
        Assert.Equal("20", TextAt(Gm + "User/_txtExp"));
        Assert.Equal("2", TextAt(Gm + "User/_txtGrade"));

        // Non-numeric input is refused with a toast and sends nothing.
        Do("type " + Gm + "User/_addCoinInput abc", "click " + Gm + "User/_addCoinBtn");
        Assert.Equal("[Android] MakeToast 请输入正整数", LastDeviceLine);
        Do("type " + Gm + "User/_addCoinInput 50", "click " + Gm + "User/_addCoinBtn", "wait 1");
        Do("type " + Gm + "User/_addCoinInput 20", "click " + Gm + "User/_addCoinBtn", "wait 1");

        Assert.Equal("[Android] MakeToast 增加金币20", LastDeviceLine);
        // Both accepted requests reach the server: 50 + 20 gives 70, while the last toast names
        // only the last amount.
        Assert.Equal(70, Player.Coins);
        // Switching tabs away and back makes the user tab show the coin count again.
        Do("click " + Gm + "Tabs/PayTab", "click " + Gm + "Tabs/UserTab");
        Assert.Equal("70", TextAt(Gm + "User/_coinDisplayer/_txtCount"));
    }

    [Fact]
    public void TheGmButtonIsHiddenInRelease()
    {
        BootToMainMenu();
        Assert.True(Shown("UIRoot/UIMainMenu/_btnExercise"));
        Assert.False(Shown("UIRoot/UIMainMenu/_btnGm"));
    }

    [Fact]
    public void AGuestGetsNoCoinsUntilTheTestLogin()
    {
        OpenGm(true);
        Do("type " + Gm + "User/_addCoinInput 5", "click " + Gm + "User/_addCoinBtn");
        Assert.Equal("[Android] MakeToast 请先去登录", LastDeviceLine);

        Do("click " + Gm + "_btnLogin", "click " + Gm + "_btnClose", "wait 1");
        // The GM login button signs in with the token "test".
        Assert.Equal("test", ProxyPlayer.Instance.CurrentUserInfo.PAuth);
        Assert.True(Shown("UIRoot/UIMainMenu/_loginedObj"));
    }

    [Fact]
    public void ThePurchaseFlagChangesOnlyTheLocalStateAndTheServerStillRefuses()
    {
        OpenGm();
        Do("click " + Gm + "Tabs/PayTab");
        Assert.Equal("未购买", TextAt(Gm + "Pay/_payStateTxt"));
        Do("click " + Gm + "Pay/_changePayBtn");
        Assert.Equal("已购买", TextAt(Gm + "Pay/_payStateTxt"));
        // The GM flag sets purchase rights only on the client.
        Assert.True(ProxyPlayer.Instance.HasLessonAuthory);

        Do("click " + Gm + "_btnClose", "wait 1", "click UIRoot/UIMainMenu/_btnExercise", "wait 3");
        Do("click UIRoot/UIExerciseChoose/_scroller/Mask/Container/1/_btn", "wait 3");
        // The server's purchase check still answers purchase 0, so the upgrade dialog opens
        // instead of the game, and the server's due date stays empty.
        Assert.Contains(Log, l => l.StartsWith("检查购买权限回调") && l.Contains("\"purchase\":0"));
        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.UpgradeDialog));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.ExerciseGame));
        Assert.Equal("", Player.DueDate);
    }

    [Fact]
    public void TheInGameGmButtonJumpsToATopicOfTheRunningGame()
    {
        OpenGm();
        SupplyGames();
        // The always-show option keeps the GM button reachable inside a game. The exercise must be
        // chosen after SupplyGames so the test game is loaded.
        Do("click " + Gm + "_btnAlwaysShowGM", "click " + Gm + "_btnClose", "wait 1", "click UIRoot/UIMainMenu/_btnExercise", "wait 3");
        Do("click UIRoot/UIExerciseChoose/_scroller/Mask/Container/0/_btn", "wait 3", "click UIRoot/UITipWindow/Normal/BtnOK", "wait 1");

        // The tap at that screen point is the in-game GM button, which opens the panel on its Game
        // tab.
        Do("tap 300 1030", "wait 1");
        Assert.True(EngineHost.Find(Gm + "Tabs/GameTab").GetComponent<Toggle>().isOn);
        Do("type " + Gm + "Game/_topicIndexInput 3", "click " + Gm + "Game/_btnGotoTopic", "wait 1");
        // A topic jump closes the GM panel and moves the running game to topic 3 of 5.
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.GM));
        Assert.Equal("题目：3/5", TextAt("UIRoot/UIExerciseGame/_infoPannel/_txtTopic"));
        Do("tap 300 1030", "wait 1", "type " + Gm + "Game/_topicIndexInput 9", "click " + Gm + "Game/_btnGotoTopic", "wait 1");
        // Index 9 is outside the script's 1 to 5 guard, so the topic stays at 3.
        Assert.Equal("题目：3/5", TextAt("UIRoot/UIExerciseGame/_infoPannel/_txtTopic"));
    }

    [Fact]
    public void TheLogConsoleShowsWhatIsLoggedWhileItIsOpen()
    {
        OpenGm();
        Do("click " + Gm + "_btnLogConsole", "click " + Gm + "Tabs/PayTab", "click " + Gm + "Pay/_changePayBtn");
        // A line logged while the console is open appears in its text, and a second click hides
        // the console.
        Assert.Contains("[Log] 使用GM修改购买状态，duedate：0", TextAt("UIRoot/LogConsole"));
        Do("click " + Gm + "_btnLogConsole");
        Assert.False(Shown("UIRoot/LogConsole"));
    }

    [Fact]
    public void ClearingLocalDataDeletesThePrefsAndEndsTheApp()
    {
        OpenGm();
        Do("click " + Gm + "User/_clearLocalDataBtn");
        Assert.False(PlayerPrefs.HasKey("Privacy"));
        // Clearing local data deletes the saved prefs and then asks the device to end the app; the
        // engine also records a quit request.
        Assert.Equal("[Android] FinishApplication", LastDeviceLine);
        Assert.True(EngineHost.QuitRequested);
    }

    /// <summary>The editor's test scene: its own start, then the test games in place of the packaged blank ones.</summary>
    private void OpenEditorGameTest()
    {
        Program.Scene("EditorGameTest");
        Do("wait 2");
        // The scene's own start runs during the wait, and the test games are written afterwards,
        // ahead of any game start.
        SupplyGames();
    }

    [Fact]
    public void EditorGameTestPlaysATypedGameInTestModeThenAPreset()
    {
        OpenEditorGameTest();
        // A typed game id starts that game in test mode. The start button hides while it runs, and
        // the tip window's OK button then begins play.
        Do("type " + Panel + "_gameId 101", "click " + Panel + "_btnStart", "wait 3");
        Assert.False(Shown(Panel + "_btnStart"));
        Assert.Equal("开始游戏", TextAt("UIRoot/UITipWindow/Normal/BtnOKText"));
        Do("click UIRoot/UITipWindow/Normal/BtnOK", "wait 1", "click EditorGameTest/GameController/ExerciseGame/Done", "wait 2");

        Assert.True(Shown(Panel + "_btnStart"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.ExerciseGame));
        Assert.Contains(Log, l => l.StartsWith("通关"));
        // A test-mode game logs its clear but sends no challenge record to the server.
        Assert.Empty(Server.State.Users.Values.SelectMany(u => u.Challenge.Keys));
        // A preset button starts a game straight away, without a typed id.
        Do("click " + Panel + "_btn4", "wait 3");
        Assert.False(Shown(Panel + "_btnStart"));
        Assert.True(Shown("EditorGameTest/GameController/ExerciseGame/Done"));
    }

    [Fact]
    public void EditorGameTestPreviewsALandFromTypedDressIds()
    {
        OpenEditorGameTest();
        // The decorate ids are separated by "|" and fill the Deco slots in order: id 1 goes to
        // Deco1, id 9 leaves Deco2 hidden, and id 2 goes to Deco3.
        Do("type " + Panel + "_house 2", "type " + Panel + "_roof 3", "type " + Panel + "_decorate 1|9|2", "click " + Panel + "_diy");

        Image Img(string name) => EngineHost.Find(Panel + "Land/" + name).GetComponent<Image>();
        Assert.Equal("House2", Img("_houseImg").sprite.name);
        Assert.Equal("Roof3", Img("_roofImg").sprite.name);
        Assert.Equal("Decorate1", Img("Deco1").sprite.name);
        Assert.False(Shown(Panel + "Land/Deco2"));
        Assert.Equal("Decorate2", Img("Deco3").sprite.name);
    }

    [Fact]
    public void FunnyTestShowsToastsTheTipWindowAndScreensThatEscapeCloses()
    {
        Program.Scene("EditorGameTest");
        Program.Scene("FunnyTest");
        Do("wait 2", "click FunnyTest/_btnToast");
        Assert.Equal("[Android] MakeToast 通用Toast测试", LastDeviceLine);
        // The typed content holds a backslash and an n, which the tip window shows as a real line
        // break.
        Do("type FunnyTest/_title 标题", "type FunnyTest/_content 一\\n二", "type FunnyTest/_cancel 取消", "click FunnyTest/_btnWindow");
        Assert.Equal("一\n二", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
        Assert.True(Shown("UIRoot/UITipWindow/Normal/BtnCancel"));

        Do("click UIRoot/UITipWindow/Normal/BtnCancel", "click FunnyTest/_btnLoadingGame", "wait 1");
        Assert.Equal("数数", TextAt("UIRoot/UILoadingGame/_txt"));
        Do("click FunnyTest/_btnLoading", "click FunnyTest/_btnUpdateRes", "wait 1");
        Assert.Equal("Lv:1", TextAt("UIRoot/UITeachGameOver/_expDisplayer/_txtLevel"));
        Assert.True(Shown("UIRoot/UIUpdateRes"));
        // Escape closes both the level-up screen and the update screen that were opened.
        Do("key Escape", "wait 1");
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.TeachGameOver));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.UpdateRes));
    }

    [Fact]
    public void FunnyTestPrintsTheAnalyticsLevelIdsAndItsSampleUploadIsRefused()
    {
        Program.Scene("EditorGameTest");
        Program.Scene("FunnyTest");
        // The key press and the typed value drive the scene's test button. It logs the analytics
        // ids for the teach and exercise levels, and the server's reply to the sample upload
        // carries status 102.
        Do("wait 2", "key U", "type FunnyTest/_text 30", "click FunnyTest/_btnTest", "wait 1");
        Assert.Contains(Log, l => l.Contains("teach-1-1-2,核心教学-数与数字-写数字-第2关") && l.Contains("exercise-1,挑战练习-数数练习"));
        Assert.Contains(Log, l => l.StartsWith("接口回调：") && l.Contains("\"status\":102"));
    }

    [Fact]
    public void PrintPauthLogsTheEncryptedSample()
    {
        Program.Scene("TestEditorTools");
        Do("frames 1", "menu TestEditorTools PrintPauth");
        // The game's own AESEncryptor (the server stand-in has a class of the same name).
        var decrypt = typeof(GameManager).Assembly.GetType("CustomEncryption.AESEncryptor").GetMethod("AESDecrypt_net");
        // The last log line is URL-escaped ciphertext. It is unescaped, then passed to the static
        // decrypt method (so the target is null), and must give the fixed pipe-separated sample.
        Assert.Equal("USER_ID|DEVICE_ID|mobile|new_user|TIMESTAMP|SIGNATURE", decrypt.Invoke(null, new object[] { Uri.UnescapeDataString(Log.Last()) }));
    }

    [Fact]
    public void TheTextureTestLoadsThePictureFromStreamingAssets()
    {
        Program.Scene("test");
        Do("frames 1", "click test/Btn", "frames 1");
        // The picture from StreamingAssets loads as a 32×32 RGBA32 texture, and the small RawImage
        // shows it.
        Assert.Equal("width:32 height:32 c:True format:RGBA32", TextAt("test/Txt"));
        Assert.Equal(32, EngineHost.Find("test/RawImg_Small").GetComponent<RawImage>().texture.width);
        // The scene hides the splash before any other device call.
        Assert.Equal("[Android] HideSplash", AndroidDevice.Lines.First());
    }

    [Fact]
    public void Test1LogsEachLifecycleCallInOrderUpToQuit()
    {
        Program.Scene("Test1");
        Do("frames 2", "quit");
        // The log must hold exactly these four calls: two from the scene's start, and OnDisable
        // and OnDestroy caused by the quit.
        Assert.Equal(new[] { "OnEnable", "Start", "OnDisable", "OnDestroy" }, Log);
    }

    [Fact]
    public void TestFloatAnimaFloatsItsObjectDownAndBackForever()
    {
        var go = new GameObject("Float");
        go.AddComponent<TestFloatAnima>();
        EngineHost.Frames(61);
        // Expects a 120-frame cycle. After 61 frames the object is 8 units down, after 60 more it
        // is back at 0, and 30 frames later it is halfway down at -4. Each value is compared to
        // two decimal places.
        Assert.Equal(-8f, go.transform.localPosition.y, 2);
        EngineHost.Frames(60);
        Assert.Equal(0f, go.transform.localPosition.y, 2);
        EngineHost.Frames(30);
        Assert.Equal(-4f, go.transform.localPosition.y, 2);
    }
}
