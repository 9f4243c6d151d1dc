/*
 * Drives the whole game through GameTest's Boot and Do helpers against the local game server and
 * the scripted Android device, then checks on-screen text, files under the persistent folder,
 * device log lines and PlayerPrefs. Each test starts with fresh statics, a fresh persistent folder
 * and a server on its own port. Download is the one helper that changes shared state: it
 * overwrites a bundle in the server's resource folder and records the original in _served, and
 * Dispose writes that original back. Hot maps a bundle path into the persistent Android folder,
 * and Count tallies device lines by prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityFramework;
using Xunit;

/// <summary>
/// The boot's branches and the background services: hot update, downloads, permissions, device check, apk
/// update, start and home ads, activities, network, shared screens, analytics, TV remote.
/// </summary>
public class BootServiceTests : GameTest
{
    /// <summary>
    /// Path prefix of the normal tip window; tests append child names such as TxtContent, BtnOK or
    /// BtnCancel.
    /// </summary>
    private const string Tip = "UIRoot/UITipWindow/Normal/";
    /// <summary>
    /// Keys are server bundle paths and values are the contents they had before this test first
    /// overwrote them.
    /// </summary>
    private readonly Dictionary<string, string> _served = new Dictionary<string, string>();

    public override void Dispose()
    {
        // The base teardown resets the engine, deletes DataDir and stops the server. The server's
        // files lie outside DataDir, so they are written back here; otherwise later tests would be
        // served the altered content.
        base.Dispose();
        foreach (KeyValuePair<string, string> served in _served)
        {
            // Each file gets back the content captured by its first TryAdd, however many times the
            // test overwrote it.
            File.WriteAllText(served.Key, served.Value);
        }
    }

    private string Hot(string path)
    {
        // For example, Hot("games/g1") gives DataDir/Android/games/g1, where the boot copies and
        // downloads bundles.
        return Path.Combine(DataDir, "Android", path);
    }

    private static int Count(string line)
    {
        // This is a prefix match, so "[Android] RequestPermission" counts refused and granted
        // lines alike.
        return AndroidDevice.Lines.FindAll(l => l.StartsWith(line)).Count;
    }

    [Fact]
    public void FirstStartCopiesThePackagedFilesWithItsProgress()
    {
        // Two seconds in, the copy is still running, so the progress label shows a partial value
        // with its leading space.
        Boot(2);

        Assert.Equal(" 37%", TextAt("UIRoot/UIUpdateRes/Percent"));
        Assert.Equal("games/g1\n", File.ReadAllText(Hot("games/g1")));
        // g3 is not put there by the copy; the download tests fetch it from the server instead.
        Assert.False(File.Exists(Hot("games/g3")));
        Assert.Contains("\"g102\"", File.ReadAllText(Hot("ResourceHotUpdateInfo.txt")));
    }

    [Fact]
    public void ALaterStartReplacesChangedFilesDeletesGoneOnesAndKeepsTheRest()
    {
        // Reads the packaged manifest from the build output. It becomes the base for a manifest as
        // an earlier start would have left it.
        string package = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Android", "ResourceHotUpdateInfo.txt"));
        // Swaps one MD5 in the manifest for another value, so that entry counts as changed. It
        // also prepends an entry g9 that the package no longer has.
        string older = package.Replace("50093B3E882456D189815F2E4245D38A", "0000")
            .Replace("\"ItemInfo\": [", "\"ItemInfo\": [{\"FolderPath\":\"/games\",\"FileName\":\"g9\",\"FileType\":0,\"MD5\":\"9\",\"HotRes\":false,\"VersionCode\":1},");
        Directory.CreateDirectory(Hot("games"));
        File.WriteAllText(Hot("ResourceHotUpdateInfo.txt"), older);
        File.WriteAllText(Hot("games/g1"), "old");
        // g2's content differs from the package, but its manifest entry is unchanged, so the boot
        // leaves the file alone and the assert below expects "kept".
        File.WriteAllText(Hot("games/g2"), "kept");
        File.WriteAllText(Hot("games/g9"), "gone");

        Boot(2);

        Assert.Equal("games/g1\n", File.ReadAllText(Hot("games/g1")));
        Assert.Equal("kept", File.ReadAllText(Hot("games/g2")));
        Assert.False(File.Exists(Hot("games/g9")));
        // The manifest written back after the merge no longer lists the dropped entry.
        Assert.DoesNotContain("g9", File.ReadAllText(Hot("ResourceHotUpdateInfo.txt")));
    }

    /// <summary>Serves the bundle with that content (the server's own file back after the test) and starts its
    /// download as the game's loaders do; a failure (OnStopCopyAsync) stops it, as it stops them.</summary>
    private List<string> Download(string bundle, string served)
    {
        // The bundle's path in the server's resource folder, under android/1/Android, with the .ab
        // extension the server serves.
        string file = Path.Combine(Server.ResDir, "android/1/Android/" + bundle + ".ab");
        // TryAdd keeps the earliest original when a test serves the same bundle twice.
        _served.TryAdd(file, File.ReadAllText(file));
        File.WriteAllText(file, served);
        var failures = new List<string>();
        Coroutine download = null;
        // Declared before the lambda is assigned, so the lambda can pass itself to RemoveListener.
        Callback failed = null;
        failed = () =>
        {
            failures.Add(bundle);
            // Detaching first means one failure is recorded only once, and later OnStopCopyAsync
            // broadcasts leave this list untouched.
            BroadcastManager.RemoveListener(ConstDefine.OnStopCopyAsync, failed);
            // download is captured by reference and gets its value at the StartCoroutine call
            // below.
            CoroutineManager.Instance.StopCoroutine(download);
        };
        BroadcastManager.AddListener(ConstDefine.OnStopCopyAsync, failed);
        download = CoroutineManager.Instance.StartCoroutine(ResourcesHotUpdateManager.Instance.IE_CheckAndDownloadRes(new[] { bundle }));
        // The list is still empty here; it fills only as the test advances time with Do.
        return failures;
    }

    [Fact]
    public void RestoringResourcesDeletesADamagedDownloadedBundle()
    {
        BootToMainMenu();
        // This content cannot match the manifest's MD5, so the restore screen must treat the file
        // as damaged.
        File.WriteAllText(Hot("games/g3"), "damaged");
        UIManager.Instance.OpenUI(EUITYPE.RestoreRes);
        Do("wait 3");

        Assert.Equal("修复成功，请返回继续学习噢~", TextAt(Tip + "TxtContent"));
        Assert.False(File.Exists(Hot("games/g3")));
    }

    [Fact]
    public void AMissingHotBundleIsDownloadedFromTheServerAndChecked()
    {
        BootToMainMenu();
        // The served text has the same form as the packaged g1 content; the asserts expect it to
        // pass the MD5 check and be kept.
        List<string> failures = Download("games/g3", "games/g3\n");
        Do("wait 2");

        Assert.Equal("games/g3\n", File.ReadAllText(Hot("games/g3")));
        Assert.Empty(failures);
    }

    [Fact]
    public void OnMobileDataTheDownloadAsksFirst()
    {
        BootToMainMenu();
        // Switches the device to mobile data, then closes the home ad that the boot opened.
        Do("device network 1", "click UIRoot/UITipAd/CloseAdBtn");
        List<string> failures = Download("games/g3", "games/g3\n");
        Do("wait 1");
        Assert.Equal("您正在使用运营商网络\n是否继续使用？", TextAt(Tip + "TxtContent"));
        Assert.False(File.Exists(Hot("games/g3")));
        // Agreeing to the mobile-data prompt lets the held download go on and closes the tip.
        Do("click " + Tip + "BtnOK", "wait 2");

        Assert.True(File.Exists(Hot("games/g3")));
        Assert.Empty(failures);
        Assert.False(Shown("UIRoot/UITipWindow"));
    }

    [Fact]
    public void WithMobileDownloadsAllowedTheDownloadDoesNotAsk()
    {
        BootToMainMenu();
        // With this player setting on, the download skips the mobile-data prompt.
        ProxyPlayer.Instance.OperationNetSwitch = true;
        Do("device network 1", "click UIRoot/UITipAd/CloseAdBtn");
        Download("games/g3", "games/g3\n");
        Do("wait 2");

        Assert.False(Shown("UIRoot/UITipWindow"));
        Assert.True(File.Exists(Hot("games/g3")));
    }

    [Fact]
    public void ACancelledDownloadIsReportedToItsLoader()
    {
        BootToMainMenu();
        Do("device network 1", "click UIRoot/UITipAd/CloseAdBtn");
        List<string> failures = Download("games/g3", "games/g3\n");
        // Cancelling the prompt broadcasts OnStopCopyAsync, which records exactly one failure.
        Do("wait 1", "click " + Tip + "BtnCancel");

        Assert.Single(failures);
        Assert.False(Shown("UIRoot/UITipWindow"));
    }

    [Fact]
    public void WithoutNetworkTheDownloadFailsWithItsTip()
    {
        BootToMainMenu();
        // The ad is closed while the network is still up, and only then does the network go off.
        Do("click UIRoot/UITipAd/CloseAdBtn", "device network 0");
        List<string> failures = Download("games/g3", "games/g3\n");
        Do("wait 1");

        Assert.Single(failures);
        Assert.Equal("网络连接不通畅\r\n请退出重试", TextAt(Tip + "TxtContent"));
        Do("click " + Tip + "BtnOK");
        Assert.False(Shown("UIRoot/UITipWindow"));
        Assert.False(File.Exists(Hot("games/g3")));
    }

    [Fact]
    public void ADownloadWithTheWrongMD5IsNotKept()
    {
        BootToMainMenu();
        // Wrong content leaves no file and raises no failure broadcast. The only trace is a log
        // line pairing the loaded MD5 with the package's.
        List<string> failures = Download("mathworld/city3", "not city3");
        Do("wait 3");

        Assert.False(File.Exists(Hot("mathworld/city3")));
        Assert.Empty(failures);
        Assert.Contains(Log, l => l.StartsWith("LoadMD5:") && l.EndsWith("<->PackageMD5:ECC84FA83FA11C13282D0BDDD2A0C8A8"));
    }

    [Fact]
    public void RefusedPermissionsAreAskedAgainFromTheFailTipAndTheStartGoesOn()
    {
        // The first permission request is refused and the next one is granted, as the two asserted
        // lines show.
        AndroidDevice.RefusePermissionsOnce = true;
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1", "click UIRoot/UIPermitTip/open_btn", "wait 1");
        Assert.Equal("猫小帅数学需要您授权电话权限，未授权将无法正常使用猫小帅数学", TextAt("UIRoot/UIPermitFailTip/tip_txt"));
        Do("click UIRoot/UIPermitFailTip/ok_btn", "wait 1");

        Assert.Equal(new[] { "[Android] RequestPermission android.permission.READ_PHONE_STATE: refused",
            "[Android] RequestPermission android.permission.READ_PHONE_STATE: granted" }, AndroidDevice.Lines.FindAll(l => l.Contains("Permission")));
        Assert.True(Shown("UIRoot/UIStartAd"));
    }

    [Fact]
    public void APermissionResultIsKeptWhenAnotherDeviceMessageFollowsItInTheSameFrame()
    {
        AndroidDevice.RefusePermissionsOnce = true;
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1", "click UIRoot/UIPermitTip/open_btn");
        // A second device message arrives in the same frame as the permission result; the fail tip
        // must still appear.
        DeviceEventHandle.Instance.CallFunction("Share", "weixin", "{}");
        Do("wait 1");

        Assert.True(Shown("UIRoot/UIPermitFailTip"));
    }

    [Fact]
    public void ADeclinedPermissionIsAskedForAgainBeforeTheStartGoesOn()
    {
        AndroidDevice.RefusePermissionsOnce = true;
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1", "click UIRoot/UIPermitTip/open_btn", "wait 1", "click UIRoot/UIPermitFailTip/close_btn", "wait 1");

        Assert.Equal(2, Count("[Android] RequestPermission"));
        Assert.True(PermissionManager.Instance.IsAllPermissionAccess());
        Assert.True(Shown("UIRoot/UIStartAd"));
    }

    [Fact]
    public void ANeverAskedPermissionIsGrantedFromTheGuidePageAndTheStartGoesOn()
    {
        // With NeverAsk also set, each further request is refused as well, so the way out goes
        // through the system settings page.
        AndroidDevice.RefusePermissionsOnce = AndroidDevice.NeverAsk = true;
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1", "click UIRoot/UIPermitTip/open_btn", "wait 1", "click UIRoot/UIPermitFailTip/ok_btn", "wait 1",
            "click UIRoot/UIPermitGuideTip/close_btn", "wait 1", "click UIRoot/UIPermitFailTip/ok_btn", "wait 1", "click UIRoot/UIPermitGuideTip/ok_btn");
        Assert.Equal(2, Count("[Android] RequestPermission android.permission.READ_PHONE_STATE: refused"));
        Assert.Equal(1, Count("[Android] goPermissionSetting"));
        Assert.Equal("其他", TextAt("UIRoot/UIPermitGuideTip/GuidePanel/open_btn/tipMobil_txt"));
        // Grants the permission while the game is paused; on resume the game checks again and
        // continues the start.
        Do("pause", "device grant", "resume", "wait 1");

        Assert.False(Shown("UIRoot/UIPermitGuideTip"));
        Assert.True(Shown("UIRoot/UIStartAd"));
    }

    [Theory]
    [InlineData("debugger", Client.ClientMode.Release, "您的设备开启了调试模式，暂无法使用app，请关闭“调试模式”后重启app", true)]
    [InlineData("rooted", Client.ClientMode.Release, "您的设备已开启root权限\n为了能正常使用，建议您\n关闭root权限", false)]
    public void TheDeviceCheckStopsADebuggedReleaseAndWarnsARootedDevice(string device, Client.ClientMode mode, string tip, bool quits)
    {
        Do("device " + device);
        Boot(2, mode);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1");
        Assert.Equal(tip, TextAt(Tip + "TxtContent"));
        Do("click " + Tip + "BtnOK", "wait 1");

        // A debugger on a Release build quits through FinishApplication. A rooted device only
        // warns, and the start goes on to the ad.
        Assert.Equal(quits, EngineHost.QuitRequested);
        Assert.Equal(quits ? 1 : 0, Count("[Android] FinishApplication"));
        Assert.Equal(!quits, Shown("UIRoot/UIStartAd"));
    }

    [Fact]
    public void ADebuggerInDevelopModeIsLetThrough()
    {
        Do("device debugger");
        // In Develop mode the same debugger check does not stop the start.
        Boot(2, Client.ClientMode.Develop);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1");

        Assert.True(Shown("UIRoot/UIStartAd"));
    }

    private const string Apk = "UIRoot/UIDownloadApk/";

    [Fact]
    public void ANewerOptionalVersionOpensItsDownloadPageAndTheStartGoesOnAfterIt()
    {
        // The second argument marks the update as optional (false) or forced (true).
        Server.SetApkVersion("1.1.0", false);
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1");
        Assert.Equal("发现新版本", TextAt(Apk + "_titleText"));
        // Sends the native message the platform raises when the web view closes; the start resumes
        // after it.
        Do("click " + Apk + "_okBtn", "native WebViewClosed", "wait 1");

        Assert.Contains("[Android] ShowWebView http://127.0.0.1:" + Server.Port + "/res/apk/game.apk 新版本更新 0", AndroidDevice.Lines);
        Assert.True(Shown("UIRoot/UIStartAd"));
    }

    [Fact]
    public void AForcedUpdateHoldsTheStartAndOffersOnlyToQuit()
    {
        Server.SetApkVersion("1.1.0", true);
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1", "click " + Apk + "_okBtn");
        // Even after the download message and the closed web view, a forced update keeps the wait
        // panel up, and its only way out is quitting.
        Do("native PlatformCallback {\"msg_type\":\"download_app\"}", "native WebViewClosed", "wait 6");
        Assert.True(Shown(Apk + "_waitObj"));
        Assert.False(Shown("UIRoot/UIStartAd"));
        Assert.Equal("退出应用", TextAt(Apk + "_cancelBtnText"));
        Do("click " + Apk + "_cancelBtn");
        Assert.True(EngineHost.QuitRequested);
    }

    [Theory]
    [InlineData("1.0", 0, Client.ClientMode.Release)]
    [InlineData("0.9.9", 0, Client.ClientMode.Release)]
    [InlineData("1.0.0.1", 0, Client.ClientMode.Release)]
    [InlineData("1.1.0", 3, Client.ClientMode.Release)]
    [InlineData("1.1.0", 0, Client.ClientMode.Develop)]
    public void TheUpdateIsAskedOnlyForANewerVersionAtMostThriceADayAndNotInDevelop(string version, int shownToday, Client.ClientMode mode)
    {
        // The counter key is per day, built from today's short date string, so a preset value of 3
        // already fills today's allowance.
        PlayerPrefs.SetInt("showDownLoadTimesKey" + DateTime.Now.ToShortDateString(), shownToday);
        Server.SetApkVersion(version, false);
        Boot(2, mode);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1");

        Assert.Equal(version == "1.0.0.1", Shown("UIRoot/UIDownloadApk"));
    }

    [Fact]
    public void OnMobileDataTheUpdateWarnsBeforeOpeningTheDownloadPage()
    {
        Server.SetApkVersion("1.1.0", false);
        Do("device network 1");
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 1", "click " + Apk + "_okBtn");
        Assert.Equal("流量提示!", TextAt(Tip + "TxtTitle"));
        Do("click " + Tip + "BtnCancel");

        // The update still opens its download page exactly once after the button pressed on the
        // warning.
        Assert.Equal(1, Count("[Android] ShowWebView http://127.0.0.1:" + Server.Port + "/res/apk/game.apk"));
    }

    [Theory]
    [InlineData("CloseAdBtn", 0)]
    [InlineData("AdBtn", 1)]
    public void TheStartAdShowsTheServersPictureAndCanBeSkippedOrOpened(string button, int pages)
    {
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 2");
        // After two seconds the skip button shows a four-second countdown, and the server's
        // picture has loaded into the ad image.
        Assert.Equal("跳过（4s）", TextAt("UIRoot/UIStartAd/CloseAdBtn"));
        Assert.NotNull(EngineHost.Find("UIRoot/UIStartAd/AdImage").GetComponent<UnityEngine.UI.RawImage>().texture);
        Do("click UIRoot/UIStartAd/" + button, "wait 1");

        // AdBtn opens the welcome page once and CloseAdBtn opens none; both go on to the login
        // prompt.
        Assert.Equal(pages, Count("[Android] ShowWebView http://127.0.0.1:" + Server.Port + "/page/welcome Welcome"));
        Assert.True(Shown("UIRoot/UILogin"));
    }

    [Theory]
    [InlineData("click UIRoot/UITipAd/TipClickBtn", 1)]
    [InlineData("wait 5", 0)]
    public void TheHomeAdShowsOnceADayAndOpensItsPageOrCloses(string action, int pages)
    {
        BootToMainMenu();
        Assert.True(Shown("UIRoot/UITipAd/FrameImage"));
        Do(action);

        Assert.False(Shown("UIRoot/UITipAd"));
        Assert.Equal(pages, Count("[Android] ShowWebView http://127.0.0.1:" + Server.Port + "/page/home_pop Summer course 0"));
        // Either way, the day's counter for the home ad is 1 afterwards.
        Assert.Equal(1, PlayerPrefs.GetInt("tipAdShowTimesKey" + DateTime.Now.ToShortDateString()));
    }

    [Fact]
    public void TheHomeAdIsNotShownAgainTheSameDay()
    {
        // With the day's count already at 1, the home ad is never loaded.
        PlayerPrefs.SetInt("tipAdShowTimesKey" + DateTime.Now.ToShortDateString(), 1);
        BootToMainMenu();

        Assert.True(Shown("UIRoot/UIMainMenu"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.TipAd));
    }

    private const string Activities = "UIRoot/UITipActivity/";

    [Fact]
    public void TheActivitiesPageThroughAndOpenTheActivityPageWhoseMessagesTheGameFollows()
    {
        BootToMainMenu();
        Do("click UIRoot/UITipAd/CloseAdBtn", "click UIRoot/UIMainMenu/_btnActivity", "wait 1");
        Assert.Equal("1/3", TextAt(Activities + "currentAgeTxt"));
        // Dragging 300 units left moves the pager to the next activity, which the button then
        // opens.
        Do("drag " + Activities + "scrollModule -300 0", "click " + Activities + "itemParentGroup/itemPrefab(Clone)/activityBtn");
        Assert.Equal("2/3", TextAt(Activities + "currentAgeTxt"));
        Do("native PlatformCallback {\"msg_type\":\"activityh5\",\"msg\":\"hd_login\"}", "wait 2");

        string page = "[Android] ShowWebView http://127.0.0.1:" + Server.Port + "/page/party?pauth=";
        // The first page URL carries an empty pauth, because a guest has no token.
        Assert.Equal(page + "&app=xueshuxue&v=1.0.0  1", AndroidDevice.Lines.Find(l => l.StartsWith(page)));
        // After the hd_login message the player is signed in, and the page reopens with a token of
        // at least 32 hex digits.
        Assert.Matches(Regex.Escape(page) + "[0-9a-f]{32,}&app=xueshuxue&v=1.0.0  1", AndroidDevice.Lines.FindLast(l => l.StartsWith(page)));
        Assert.True(ProxyPlayer.Instance.IsLogin);
    }

    [Fact]
    public void AnActivityPagesRestoreWithoutOrdersOffersToBuyOrCancel()
    {
        BootToMainMenu();
        Do("click UIRoot/UITipAd/CloseAdBtn", "click UIRoot/UIMainMenu/_btnActivity", "wait 1");
        Do("click " + Activities + "itemParentGroup/itemPrefab(Clone)/activityBtn");
        // A restore request from the page for a player with no orders opens a buy-or-cancel tip.
        Do("native PlatformCallback {\"msg_type\":\"activityh5\",\"msg\":\"restore_records\"}", "wait 1");
        Assert.Equal("未购买该课程，是否购买？", TextAt(Tip + "TxtContent"));
        Assert.Equal("购买", TextAt(Tip + "BtnOKText"));
        Assert.Equal("取消", TextAt(Tip + "BtnCancelText"));
        Do("click " + Tip + "BtnCancel");

        Assert.False(Shown("UIRoot/UITipWindow"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.BuyPage));
    }

    [Fact]
    public void AStartOfflineFetchesTheServerInfoWhenTheNetworkComesBackWithToastsOfTheChanges()
    {
        // The start runs with no network; the server info is fetched only once the network comes
        // back.
        Do("device network 0");
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 3");
        Assert.True(Shown("UIRoot/UIMainMenu"));
        Assert.False(ProxyNetData.Instance.HomeAdInited);
        Do("device network 1", "wait 1");
        Assert.True(ProxyNetData.Instance.HomeAdInited);
        Do("device network 0");

        // Only two toasts appear, one on switching to mobile data and one on losing the network
        // again.
        Assert.Equal(new[] { "[Android] MakeToast 您正在使用运营商网络", "[Android] MakeToast 网络连接失败，请重试" },
            AndroidDevice.Lines.FindAll(l => l.StartsWith("[Android] MakeToast")));
    }

    [Fact]
    public void TheAnalyticsStartAtBootAndLogThePlayersSteps()
    {
        BootToMainMenu();
        Do("click UIRoot/UITipAd/CloseAdBtn", "click UIRoot/UIMainMenu/_btnActivity");

        // These lines come from the Unity log, not the device lines: the init, then the guest and
        // home events, then home_enter with the button's label.
        Assert.Equal(new[] { "[Android] UmengInit", "[Android] UmengEvent guest", "[Android] UmengEvent guest_enter", "[Android] UmengEvent home",
            "[Android] UmengEvent home_enter 活动" },
            Log.FindAll(l => l.StartsWith("[Android] Umeng")));
    }

    [Fact]
    public void TheTipWindowClosesOnBackAndRunsTheButtonsCallbacks()
    {
        PlayerPrefs.SetInt("TeachEntranceGuide", 1);
        BootToMainMenu();
        // Back opens the quit confirmation. Its OK button carries the cancel label, so on this
        // dialog BtnCancel is the button that quits.
        Do("click UIRoot/UITipAd/CloseAdBtn", "wait 1", "back");
        Assert.Equal("确定退出猫小帅数学吗？", TextAt(Tip + "TxtContent"));
        Assert.Equal("取消", TextAt(Tip + "BtnOKText"));
        // A second back closes the tip without quitting.
        Do("back", "wait 1");
        Assert.False(Shown("UIRoot/UITipWindow"));
        Do("back", "click " + Tip + "BtnCancel");

        Assert.Equal(1, Count("[Android] FinishApplication"));
    }

    [Theory]
    [InlineData(new[] { "key RightArrow" }, true)]
    [InlineData(new[] { "key RightArrow", "key LeftArrow" }, false)]
    public void TheTVRemoteMovesTheFocusBetweenTheDialogsButtonsAndPressesTheFocusedOne(string[] keys, bool signedIn)
    {
        Boot(2);
        // The guest button opens the tip whose buttons the remote keys move between.
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 8", "click UIRoot/UILogin/touristsBtn");
        // RightArrow moves the focus to the other button, and a following LeftArrow moves it back.
        // Return then presses whichever button has the focus, and only one of the two signs the
        // player in.
        Do(keys);
        Do("key Return", "wait 3");

        Assert.True(Shown("UIRoot/UIMainMenu"));
        Assert.Equal(signedIn, ProxyPlayer.Instance.IsLogin);
    }
}
