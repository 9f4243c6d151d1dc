/*
 * Drives the app's startup as one long coroutine, then keeps a per-second clock running. Init
 * subscribes to CoroutineManager events, brings up the UI system and the UpdateRes progress panel,
 * and loads hot-update resources and XML. It then runs a fixed chain of gated steps (privacy,
 * permissions, device check, apk update, game root and TV-fit prefabs, navigation info, UI
 * preload) before GameLaunch shows the start ad, login, main menu and main-menu popup and finally
 * calls Launch. Most steps set a local flag from a UI or load callback and poll it every fixed
 * update, so the chain only advances once each callback has fired.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;
using CustomEncryption;
using ModuleArt;

[MonoSingletonPath("[Game]/GameManager")]
public class GameManager : ManagerBase,ISingleton
{
    /// <summary>
    /// Reset to false by OnSingletonInit and set true by Init just before GameLaunch starts.
    /// </summary>
    private bool _inited;
    /// <summary>
    /// LoadGameRoot raises this before it issues the request, and LoadGameRootDone lowers it on
    /// both success and failure, so the wait loop ends either way.
    /// </summary>
    private int _waitLoadCount;
    /// <summary>
    /// True while DownloadApkCheck is waiting; DownloadApkCheckDone clears it, which releases that
    /// wait loop.
    /// </summary>
    private bool _downLoadApkCheck; // 是否已经检查是否需要下载apk
    /// <summary>
    /// Advanced by CountSecond; seconds and minutes roll over at 60 into the next unit, and hours
    /// keep growing.
    /// </summary>
    private int _passedSecond; // 过去的时间计时(s)
    private int _passedMinute; // 过去的时间计时(m)
    private int _passedHour;   // 过去的时间计时(h)

    /// <summary>
    /// Set false at the start of LoadTVFitModule and set true by its completion callback whether
    /// the load succeeded or failed.
    /// </summary>
    private bool _isTVFitModuleLoadDone;

    public static GameManager Instance
    {
        get
        {
            return MonoSingletonProperty<GameManager>.Instance;
        }
    }

    /// <summary>
    /// Runs when the singleton is created and marks startup as not yet finished.
    /// </summary>
    public void OnSingletonInit()
    {
        _inited = false;
    }

    public IEnumerator Init()
    {
        Debug.Log("MXS-APP GameManager Init");
        // These four handlers are hooked here and removed together in OnClientDestroy, which also
        // unhooks itself.
        CoroutineManager.Instance.onUpdate += OnUpdate;
        CoroutineManager.Instance.onDestroy += OnClientDestroy;
        CoroutineManager.Instance.onApplicationFocus += OnAppFocus;
        CoroutineManager.Instance.onApplicationPause += OnAppPause;

        ProxyNetData.Instance.InitPrivacy();
        // The UI system must be ready before any LoadUI or OpenUI call below.
        yield return UIManager.Instance.Init();

        //显示进度条界面
        UIManager.Instance.LoadUI(EUITYPE.LoadingSimple);
        // Waits until the UpdateRes panel is open, because SetLoadProcess fetches that loaded
        // panel and calls into it; every SetLoadProcess call comes after this point.
        yield return OpenProgressPanel();
        DeviceEventHandle.Instance.CallFunction("HideSplash");
        SetLoadProcess(0f);

        //热更文件加载
        ResourcesHotUpdateManager.Instance.SetHotUpdateLoadPath(ResourcesManager.ERESOURCES_LOAD_HOT_PATH.PersistentDataPath);
        // Hot-update loading fills 0 to 0.4 of the bar: for example, file 5 of 10 gives 5 / 10 *
        // 0.4 = 0.2.
        yield return ResourcesHotUpdateManager.Instance.InitLocalHotupdateResouseCode((curIndex, total) =>
        {
             SetLoadProcess((float)curIndex/total * 0.4f);
        },false);

        AssetBundleManager.Instance.Log();
     
        // Later asset loads are pointed at the persistent-data folder for the current platform and
        // told to use hot-update resources.
        AssetBundleManager.Instance.HotUpdatePath = Define_Path.PersistentDataPath + "/" + Define_Path.Platform;
        ResourcesManager.Instance.UseHotUpdateResources = true;
        
        // 等待读取xml完成
        yield return XmlManager.Instance.WaitParseXml(OnXmlParseProgress);

        ProxyPlayer.Instance.InitUserInfo();        
        ProxyNetData.Instance.InitCommonNetInfos();

        //刷新商品信息
        PaymentManager.Instance.RefreshProductInfo();

        //隐私协议弹窗
        yield return ShowPrivacy();

        //等待获得安卓必要权限
        yield return AndroidPermissionCheck();

        //检查设备合法性
        yield return ICheckDevice();

        // The apk update check is skipped in Develop mode; every other mode runs it.
        if (Client.Instance.mode != Client.ClientMode.Develop)
            yield return DownloadApkCheck();

        // After the 0.4 hot-update share, the bar jumps to fixed milestones 0.5, 0.8, 0.9 and
        // 0.99. It is never set to 1 here; the loading panel is closed instead by the start ad,
        // login or main menu step.
        SetLoadProcess(0.5f);

        // 加载游戏对象
        yield return LoadGameRoot();
        // Runs only after LoadGameRoot's wait has ended, so the two prefabs load one after the
        // other.
        yield return LoadTVFitModule();

        SetLoadProcess(0.8f);
        //尝试加载游客登录开关

        yield return NavigationTryLoad();

        SetLoadProcess(0.9f);

        //友盟统计
        UmengHandle.Instance.Init();

        //预加载启动广告，登录界面和主界面
        yield return UiPreLoad();

        SetLoadProcess(0.99f);
        // **在这里开始处理启动流程
        _inited = true;
        yield return GameLaunch();
    }

    private IEnumerator GameLaunch()
    {

        yield return ShowStartAd();

        // 显示登陆页面
        yield return ShowLoginPage();

        // 显示首页
        yield return ShowMainMenu();
        // Launch-finished is broadcast as soon as the main menu is open, before the popup-ad step,
        // so listeners do not wait on the popup.
        BroadcastManager.Broadcast(ConstMSG.GAME_LAUNCH_FINISH);

        //显示首页弹窗广告
        yield return ShowMainMenuAd();

        // The per-second clock starts only after the popup-ad step has finished.
        Launch();

        // One frame passes before listeners get ON_TIKTOK_NOTE_SHOW with true for MainMenu;
        // ShowMainMenu already sent the same message with false when the menu opened.
        yield return null;
        BroadcastManager.Broadcast(ConstMSG.ON_TIKTOK_NOTE_SHOW, true, EUITYPE.MainMenu);
    }

    private IEnumerator OpenProgressPanel()
    {
        XMDebug.Log("加载进度条界面加载开始");
        WaitForFixedUpdate waitfor2 = new WaitForFixedUpdate();
        bool isOpen = false;
        // OpenUI reports completion through the callback, and the loop below polls the captured
        // flag every fixed update.
        UIManager.Instance.OpenUI(EUITYPE.UpdateRes,
        (UIBase ui)=>
        {
            isOpen = true;
        });
        while(isOpen == false)
        {
            yield return waitfor2;
        }
        XMDebug.Log("加载进度条界面加载结束");
    }
    //隐私协议流程
    private IEnumerator ShowPrivacy()
    {
        Debug.Log("隐私协议弹窗流程开始");
        bool privacyShowDone = false;
        UIPrivacy.InitLocalVersion();
        // If it was never shown, the dialog always opens. If it was shown before, it reopens only
        // when server privacy info exists, requests a popup, and UIPrivacy.SheckUpdateVersion
        // returns true; otherwise the step ends at once.
        if (UIPrivacy.CheckShowed())
        {
            if((ProxyNetData.Instance.PrivacyInfo!=null && ProxyNetData.Instance.PrivacyInfo.Popup && UIPrivacy.SheckUpdateVersion()))
            {
                // Completion comes from the dialog's CloseFunc, which is set once the UI opens, so
                // the wait below lasts until the user closes it.
                UIManager.Instance.OpenUI(EUITYPE.Privacy, (ui) =>
                {
                    (ui as UIPrivacy).CloseFunc = () =>
                    {
                        privacyShowDone = true;
                    };
                });
            }
            else
            {
                privacyShowDone = true;
            }
        }
        else
        {
            UIManager.Instance.OpenUI(EUITYPE.Privacy, (ui) =>
            {
                (ui as UIPrivacy).CloseFunc = () =>
                {
                    privacyShowDone = true;
                };
            });
        }

        WaitForFixedUpdate waitfor = new WaitForFixedUpdate();
        while (privacyShowDone==false)
        {
            yield return waitfor;
        }
        Debug.Log("隐私协议弹窗流程结束");
    }
    
    //权限检查检查流程
    private IEnumerator AndroidPermissionCheck()
    {
        XMDebug.Log("安卓权限检查流程开始");
        PermissionManager.Instance.StartUp();
        bool hasPermision = false;
        // The tip panel appears only when some required permission is missing.
        if (!PermissionManager.Instance.IsAllPermissionAccess())
        {
            UIManager.Instance.OpenUI(EUITYPE.PermitTip, (ui) =>
            {
                (ui as UIPermitTip).SetPermitContent(PermissionManager.Instance.GetPermitArray,(result)=> {
                    // A false result leaves hasPermision false, so the loop below keeps polling;
                    // only a true result lets startup continue.
                    hasPermision = result;
                    if (!hasPermision)
                    {
                        XMDebug.LogError("异常:申请安卓必要权限未通过，却已结束申请流程");
                    }
                      
                });
            });
        }
        else
        {
            hasPermision = true;
        }
        WaitForFixedUpdate waitFor = new WaitForFixedUpdate();
        while (!hasPermision)
        {
            yield return waitFor;
        }
        XMDebug.Log("安卓权限检查流程结束"); ;
    }

    //apk更新检查流程
    private IEnumerator DownloadApkCheck()
    {
        XMDebug.Log("apk更新检查流程开始");
        // 网络模块加载
        if (!ProxyNetData.Instance.VerUpdateTryLoad)
        {
            XMDebug.Log("确保apk更新信息流程开始");
            float timer = 0;
            // Counts frame time while ProxyNetData tries to load version info. After 5 seconds
            // (about 300 frames at 60 fps) the flag is forced true, so the loop exits on its next
            // check.
            while (!ProxyNetData.Instance.VerUpdateTryLoad)
            {
                timer += Time.deltaTime;
                if(timer>= 5f)
                {
                    XMDebug.Log("获取apk更新信息超时");
                    ProxyNetData.Instance.VerUpdateTryLoad = true;
                }
                yield return null;
            }
            XMDebug.Log("确保apk更新信息流程结束");
        }

        // The flag must be raised before the possible direct DownloadApkCheckDone call below,
        // which clears it. In the other order the direct call would be overwritten, and the loop
        // would wait for a broadcast nobody listens for.
        _downLoadApkCheck = true;
        bool apkCheckBranch = false;

        //没网大跳过
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None && ProxyNetData.Instance.VerUpInfo != null)
        {
            //Android
            UIDownloadApk.EAPKUPDATESTATE haveUpdate = UIDownloadApk.EAPKUPDATESTATE.none;
            // Missing version info also skips the dialog, and so does having no network.
            haveUpdate = UIDownloadApk.CheckNeedUpdate(ProxyNetData.Instance.VerUpInfo.Version,ProxyNetData.Instance.VerUpInfo.Force);
            // Any state other than none registers for ON_DOWNLOAD_CHECK_DONE and asks the user;
            // the wait then ends only when that message is broadcast.
            if (haveUpdate != UIDownloadApk.EAPKUPDATESTATE.none)
            {
                apkCheckBranch = true;
                BroadcastManager.AddListener(ConstMSG.ON_DOWNLOAD_CHECK_DONE, DownloadApkCheckDone);
                UIDownloadApk.AskForUpdate(haveUpdate);
            }  
        }
        
        if(apkCheckBranch == false)
        {
            DownloadApkCheckDone();
        }
        WaitForFixedUpdate waitForcheck = new WaitForFixedUpdate();
        while (_downLoadApkCheck)
        {
            yield return waitForcheck;
        }
        XMDebug.Log("apk更新检查流程结束");
    }

    /// <summary>
    /// Reached either directly or through the broadcast; it unregisters itself and clears
    /// _downLoadApkCheck, which ends DownloadApkCheck's wait.
    /// </summary>
    private void DownloadApkCheckDone()
    {
        BroadcastManager.RemoveListener(ConstMSG.ON_DOWNLOAD_CHECK_DONE, DownloadApkCheckDone);
        _downLoadApkCheck = false;
    }

    //导航开关信息流程
    private IEnumerator NavigationTryLoad()
    {
        // Uses the same 5-second frame-time wait as the version-info step, here for the navigation
        // switches that ShowLoginPage reads later.
        if (!ProxyNetData.Instance.NavigationTryLoad)
        {
            XMDebug.Log("确保导航开关加载信息流程开始");
            float timer = 0;
            while (!ProxyNetData.Instance.NavigationTryLoad)
            {
                timer += Time.deltaTime;
                if (timer >= 5f)
                {
                    Debug.Log("获取导航开关信息超时");
                    ProxyNetData.Instance.NavigationTryLoad = true;
                }
                yield return null;
            }
            XMDebug.Log("确保导航开关信息加载流程结束");
        }
    }

    //预加载ui画面
    private IEnumerator UiPreLoad()
    {
        XMDebug.Log("界面预加载流程开始");
        EUITYPE loadType = EUITYPE.None;
        loadType = EUITYPE.StartAd;
        UIManager.Instance.LoadUI(loadType);
        // Each panel is requested and awaited in turn, StartAd then Login then MainMenu, so
        // GameLaunch finds them loaded. The lambdas capture loadType itself, but it is reassigned
        // only after each wait ends, so every WaitUntil checks the panel just requested.
        yield return new WaitUntil(() => { return UIManager.Instance.GetLoadedUI(loadType) != null; });

        loadType = EUITYPE.Login;
        UIManager.Instance.LoadUI(loadType);
        yield return new WaitUntil(() => { return UIManager.Instance.GetLoadedUI(loadType) != null; });

        loadType = EUITYPE.MainMenu;
        UIManager.Instance.LoadUI(loadType);
        yield return new WaitUntil(() => { return UIManager.Instance.GetLoadedUI(loadType) != null; });

        XMDebug.Log("界面预加载流程结束"); ;
    }

    //显示启动广告流程
    private IEnumerator ShowStartAd()
    {
        XMDebug.Log("启动广告流程开始");
        
                //启动广告信息加载
        if (!ProxyNetData.Instance.StartAdTryLoad)
        {
            XMDebug.Log("确保启动广告信息流程开始");
            float timer = 0;
            // Same 5-second frame-time wait as the other try-load flags, here for start-ad info.
            while (!ProxyNetData.Instance.StartAdTryLoad)
            {
                timer += Time.deltaTime;
                if (timer >= 5f)
                {
                    XMDebug.Log("获取启动广告更新信息超时");
                    ProxyNetData.Instance.StartAdTryLoad = true;
                }
                yield return null;
            }
            XMDebug.Log("确保启动广告信息流程结束");
        }

        WaitForFixedUpdate allwaitfor = new WaitForFixedUpdate();

        bool startAdDone = false;
        //无网络或错误则跳过启动广告
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None && ProxyNetData.Instance.StartAdInfo!=null)
        {
            //等待显示启动广告
            UIStartAd uis = UIManager.Instance.GetLoadedUI(EUITYPE.StartAd) as UIStartAd;
            while(uis==null)
            {
                yield return allwaitfor;
            }

            //等待广告图加载完成
            yield return uis.WaitAdImageGot();

            // When the image loaded, the ad opens, closes the loading panel, and the step waits
            // for OnAdFinish. When it failed, the ad panel is closed and the step ends.
            if(uis.IsAdPicLoadSucess)
            {
                UIManager.Instance.OpenUI(EUITYPE.StartAd,(uibase) =>
                {
                    TryCloseUI(EUITYPE.UpdateRes);
                    //显示
                    UIStartAd tUIStartAd = uibase as UIStartAd;
                    tUIStartAd.OnAdFinish = () =>
                    {
                        startAdDone = true;
                    };
                    tUIStartAd.ShowStartAd();
                });
            }
            else
            {
                //加载广告图失败就关掉启动广告
                UIManager.Instance.CloseUI(EUITYPE.StartAd);
                startAdDone = true;
            }
        }
        else
        {
            startAdDone = true;
        }
        while (startAdDone == false)
        {
            yield return allwaitfor;
        }
        XMDebug.Log("启动广告流程结束");
    }
    /// <summary>
    /// 显示登录界面
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowLoginPage()
    {
        XMDebug.Log("登录页流程开始");
        bool loginPageDone = false;
        // The login dialog is shown only to a user who is not logged in while NavigationInfo's
        // VisitorLogin switch is on; a null anywhere along that chain skips it.
        if (!ProxyPlayer.Instance.IsLogin && ProxyNetData.Instance.NavigationInfo!=null
            && ProxyNetData.Instance.NavigationInfo.VisitorLogin!=null && ProxyNetData.Instance.NavigationInfo.VisitorLogin.Switch)
        {         
            // 显示游客使用登录弹窗
            UIManager.Instance.OpenUI(EUITYPE.Login, (ui) =>
            {
                TryCloseUI(EUITYPE.UpdateRes);
                TryCloseUI(EUITYPE.StartAd);
                UILogin uil = ui as UILogin;
                // The login result is not inspected; any finish ends the step.
                uil.OnLoginFinish = (result) =>
                {
                    loginPageDone = true;
                };
            });
        }
        else
        {
            loginPageDone = true;
        }
        WaitForFixedUpdate waitfor = new WaitForFixedUpdate();
        while (loginPageDone==false)
        {
            yield return waitfor;
        }
        XMDebug.Log("登录页流程结束");
    }

    /// <summary>
    /// 显示主菜单
    /// </summary>
    private IEnumerator ShowMainMenu()
    {
        XMDebug.Log("首页流程开始");
        bool opened = false;
        var intent = new UIIntent(EUITYPE.MainMenu);
        // Closes whichever of UpdateRes, StartAd and Login are still loaded, starts the common
        // music, broadcasts ON_TIKTOK_NOTE_SHOW with false, and then releases the wait.
        intent.LoadDoneCallback = (ui) =>
        {
            TryCloseUI(EUITYPE.UpdateRes);
            TryCloseUI(EUITYPE.StartAd);
            TryCloseUI(EUITYPE.Login);
            PlayCommonBgm();
            BroadcastManager.Broadcast(ConstMSG.ON_TIKTOK_NOTE_SHOW, false, EUITYPE.MainMenu);
            opened = true;
        };
        intent.PutExtra("firstopen", true);
        UIManager.Instance.OpenUI(intent);
        WaitForFixedUpdate waitfor = new WaitForFixedUpdate();
        while (opened == false)
        {
            yield return waitfor;
        }
        XMDebug.Log("首页流程结束");
    }
    //iOS游客权限绑定引导流程
    private IEnumerator IBindAccount()
    {
        XMDebug.Log("iOS游客权限绑定引导流程开始");
        bool bindDone = false;

        // BindAccount opens only when UIBindAccount.CheckShow allows it; the callback passed
        // through the intent extra ends the wait.
        if (UIBindAccount.CheckShow())
        {
            var intent = new UIIntent(EUITYPE.BindAccount);
            Callback bindDoneCallback = () => { bindDone = true; };
            intent.PutExtra("OnDoneCallback", bindDoneCallback);
            UIManager.Instance.OpenUI(intent);
        }
        else
        {
            bindDone = true;
        }

        WaitForFixedUpdate waitfor = new WaitForFixedUpdate();
        while (bindDone == false)
        {
            yield return waitfor;
        }
        XMDebug.Log("iOS游客权限绑定引导流程结束");
    }
    /// <summary>
    /// Set from outside through SetShowedExperienceTip; while true, ShowMainMenuAd shows the
    /// experience prompt instead of the popup ad.
    /// </summary>
    private bool _isHaveShowExperienceTip = false;
    public void SetShowedExperienceTip()
    {
        _isHaveShowExperienceTip = true;
    }
    //首页弹窗广告流程
    private IEnumerator ShowMainMenuAd()
    {
        XMDebug.Log("首页弹窗广告流程开始");
        bool adDone = false;
        var gameInfo = ProxyPlayer.Instance.CurrentUserInfo.GameInfo;
        // The experience prompt takes priority over the popup ad; it is opened and the step ends
        // at once, without waiting for the prompt to close.
        if (_isHaveShowExperienceTip || (gameInfo.IsInExperienceDate && ProxyPlayer.Instance.IsNeedShowExperienceActivete()))
        {
            //显示激活提示框
            ShowExperienceTipActive();
            adDone = true;
        }
        else if (UITipAd.CheckShowTimes())
        {
            // The popup-ad path mirrors the start ad: load the panel, wait for it, wait for its
            // image, then either show it or close it.
            UIManager.Instance.LoadUI(EUITYPE.TipAd);

            //等待弹窗广告ui生成
            yield return new WaitUntil(() => { return UIManager.Instance.GetLoadedUI(EUITYPE.TipAd) != null; });

            UITipAd uis = UIManager.Instance.GetLoadedUI(EUITYPE.TipAd) as UITipAd;

            //等待广告图加载完成
            yield return uis.WaitAdImageGot();

            if (uis.IsAdPicLoadSucess)
            {
                //显示弹窗广告
                UIManager.Instance.OpenUI(EUITYPE.TipAd, (ui) =>
                {
                    UITipAd tui = ui as UITipAd;
                    tui.SetFinishCallback(()=> 
                    { 
                        adDone = true;
                     });
                });
            }
            else
            {
                UIManager.Instance.CloseUI(EUITYPE.TipAd);
                adDone = true;
            }
        }
        else
        {
            adDone = true;
        }

        WaitForFixedUpdate waitfor = new WaitForFixedUpdate();
        while (adDone == false)
        {
            yield return waitfor;
        }

        XMDebug.Log("首页弹窗广告流程结束"); 
    }
    /// <summary>
    /// 显示体验到期提示框
    /// </summary>
    void ShowExperienceTipActive()
    {
        UIManager.Instance.OpenUI(EUITYPE.ExperienceActivate);
    }

    /// <summary>
    /// 启动流程完成
    /// </summary>
    public void Launch()
    {
        // Starts the clock: CountSecond runs at once and then every 1 second, driving GameRest and
        // the per-minute network check.
        InvokeRepeating("CountSecond", 0, 1);
        GameRest.Instance.Init();

        CheckLoginException();

        XMDebug.Log("启动流程完毕!");
    }


    /// <summary>
    /// 检查登录异常
    /// </summary>
    private void CheckLoginException()
    {
        // A login exception recorded on ProxyPlayer is handed to LoginManager only here, after the
        // main menu and popup steps are done.
        if (ProxyPlayer.Instance.HasLoginException)
        {
            LoginManager.Instance.DealLoginException(ProxyPlayer.Instance.LoginExceptionCode);
        }
    }

    /// <summary>
    /// 设置加载进度
    /// </summary>
    /// <param name="process"></param>
    private void SetLoadProcess(float process)
    {
        (UIManager.Instance.GetLoadedUI(EUITYPE.UpdateRes) as UIUpdateRes).SetProgress(process);
    }

    /// <summary>
    /// Closes a panel only if it is loaded, so launch steps can close panels that may never have
    /// been opened.
    /// </summary>
    private void TryCloseUI(EUITYPE type)
    {
        if (UIManager.Instance.GetLoadedUI(type) != null)
        {
            UIManager.Instance.CloseUI(type);
        }
    }

    /// <summary>
    /// 游戏过去的每秒
    /// </summary>
    private void CountSecond()
    {
        // Per-second work runs before the rollover. Example: at 59 s a tick makes 60, PassSeond
        // runs, then seconds wrap to 0, minutes rise and PassMinute runs; at 60 minutes the hour
        // rises the same way.
        _passedSecond += 1;
        PassSeond();

        if (_passedSecond >= 60)
        {
            _passedMinute += 1;
            _passedSecond -= 60;

            PassMinute();
            if (_passedMinute >= 60)
            {
                _passedHour += 1;
                _passedMinute -= 60;
            }
        }
    }

    /// <summary>
    /// 每秒钟处理的内容
    /// </summary>
    private void PassSeond()
    {
        // GameRest is told that one second has passed on every tick.
        GameRest.Instance.TimePassed(1);
    }

    /// <summary>
    /// 每分钟处理的逻辑
    /// </summary>
    private void PassMinute()
    {
        // The network state is re-checked once a minute.
        DeviceManager.Instance.CheckNetworkState();
    }

    /// <summary>
    /// 每帧处理的内容
    /// </summary>
    private void OnUpdate()
    {
        // Only one branch fires per frame, tested in the order release, press, hold.
        if (Input.GetMouseButtonUp(0))
        {
            OnTouchUp(Input.mousePosition);
        }
        else if (Input.GetMouseButtonDown(0))
        {
            OnTouchDown(Input.mousePosition);
        }
        else if (Input.GetMouseButton(0))
        {
            OnTouchPress(Input.mousePosition);
        }
    }
    private void OnClientDestroy()
    {
        // Removes the four handlers that Init added.
        CoroutineManager.Instance.onUpdate -= OnUpdate;
        CoroutineManager.Instance.onDestroy -= OnClientDestroy;
        CoroutineManager.Instance.onApplicationFocus -= OnAppFocus;
        CoroutineManager.Instance.onApplicationPause -= OnAppPause;
    }


    #region 手势

    private void OnTouchDown(Vector2 clickPos)
    {

    }

    private void OnTouchPress(Vector2 clickPos)
    {

    }

    private void OnTouchUp(Vector2 clickPos)
    {

    }

    #endregion 手势
    /// <summary>
    /// Gaining or losing focus, like pausing or resuming, goes through StopUIBtnAudio; the argument
    /// is not consulted.
    /// </summary>
    private void OnAppFocus(bool isFocus)
    {
        StopUIBtnAudio();
    }

    private void OnAppPause(bool isPause)
    {
        StopUIBtnAudio();
    }

    /// <summary>
    /// 当xml解析完成进度改变
    /// </summary>
    /// <param name="progress"> 0~1 </param>
    private void OnXmlParseProgress(float progress)
    {

    }

    #region 请求游戏对象

    private IEnumerator LoadGameRoot()
    {
        // Requests the GameController object from the gameroot asset with hot-update enabled.
        AssetItem item = new AssetItem("prefabs/gameroot", new string[] { "GameController" });
        item.SetHotUpdate(true).SetFinishCallBack(LoadGameRootDone);
        _waitLoadCount++;
        ResourcesManager.Instance.Load(item);

        // Wait Load
        while (_waitLoadCount != 0)
        {
            yield return new WaitForFixedUpdate();
        }
        yield return null;
    }

    private void LoadGameRootDone(AssetItem loadItem)
    {
        if (loadItem.AssetStage == EASSETSTAGE.FINISH)
        {
            // 获取资源
            GameObject loadObj = loadItem.AssetObjectDic["GameController"] as GameObject;

            // 实例化对象
            GameObject go = GameObject.Instantiate(loadObj) as GameObject;
            GameObjectTool.ReplaceNameWithoutClone(go);
            // The instance is parented under this manager's transform, and the loaded item is then
            // unloaded.
            go.transform.SetParent(transform);

            _waitLoadCount--;
            ResourcesManager.Instance.UnLoad(loadItem);
        }
        else
        {
            Debug.LogError("Load GameRoot Fail");
            // On failure the counter still drops, so LoadGameRoot's loop ends; no game root is
            // created in that case.
            _waitLoadCount--;
        }

    }
    #endregion 请求游戏对象

    #region 设备合法性检查
    private IEnumerator ICheckDevice()
    {
        bool handle = false;
        // The debugger check runs only in Release mode. Its dialog's only action, OK, calls
        // CommonUtil.FinishApplication, and handle stays true, so startup does not pass this step.
        if (Client.Instance.mode == Client.ClientMode.Release)
        {
            if (CheckDebugMode())
            {
                handle = true;
                var intent = new UIIntent(EUITYPE.TipWindow);
                intent.PutExtra("tipWindowType", TipWindowType.Normal);
                intent.PutExtra("content", "您的设备开启了调试模式，暂无法使用app，请关闭“调试模式”后重启app");
                Callback btnOkCallback = () => { CommonUtil.FinishApplication(); };
                intent.PutExtra("btnOkName", "知道了");
                intent.PutExtra("btnOkCallback", btnOkCallback);
                UIManager.Instance.OpenUI(intent);
            }
        }

        if (!handle)
        {
            // The root check runs in any mode unless the debug dialog is already up; its OK closes
            // the dialog and clears handle, which lets startup continue.
            if (CheckRootMode())
            {
                handle = true;
                var intent = new UIIntent(EUITYPE.TipWindow);
                intent.PutExtra("tipWindowType", TipWindowType.Normal);
                intent.PutExtra("content", "您的设备已开启root权限\n为了能正常使用，建议您\n关闭root权限");
                Callback btnOkCallback = () => { UIManager.Instance.CloseUI(EUITYPE.TipWindow); handle = false; };
                intent.PutExtra("btnOkName", "知道了");
                intent.PutExtra("btnOkCallback", btnOkCallback);
                UIManager.Instance.OpenUI(intent);
            }
        }

        WaitForFixedUpdate waitfor = new WaitForFixedUpdate();
        // Polls the shared handle flag every fixed update; when no dialog was opened it is already
        // false, and only one extra frame passes.
        while (handle == true)
            yield return waitfor;
        yield return null;
    }

    private bool CheckDebugMode()
    {
        bool isDebuggerConnected = false; 
        if(Application.platform == RuntimePlatform.Android)
        {
            try
            {
                // Queries the native side by function name; any exception is swallowed and
                // reported as no debugger, and other platforms always report false.
                isDebuggerConnected = DeviceEventHandle.Instance.CallFunction<bool>("IsDebuggerConnected");
            }
            catch(Exception)
            {
            }
        }
        return isDebuggerConnected;
    }

    private bool CheckRootMode()
    {
        bool isDeviceRooted = false;
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                // Same pattern as CheckDebugMode: an exception or a non-Android platform yields
                // false.
                isDeviceRooted = DeviceEventHandle.Instance.CallFunction<bool>("IsDeviceRooted");
            }
            catch(Exception)
            {
            }
        }
        return isDeviceRooted;
    }
    #endregion

    private void StopUIBtnAudio()
    {
        // Sound is stopped when no GameController exists yet or the game has not started; during a
        // started game nothing is stopped.
        if (GameController.Instance == null)
        {
            AudioManager.Instance.StopSound();
            return;
        }
        if (GameController.Instance.IsGameStarted == false)
        {
            AudioManager.Instance.StopSound();
        }
    }

    /// <summary>
    /// 播放通用背景音乐
    /// </summary>
    public void PlayCommonBgm()
    {
        CommonAudioResManager.Instance.PlayMusic("Audio/CommonBgm");
    }

    private IEnumerator LoadTVFitModule()
    {
        // Cleared before the request so the loop below waits for this load's callback.
        _isTVFitModuleLoadDone = false;
        AssetItem item = new AssetItem("prefabs/tvfit", new string[] { "TVFit" });
        item.SetHotUpdate(true).SetFinishCallBack(LoadTVFitModuleDone);
        ResourcesManager.Instance.Load(item);

        // Wait Load
        while (!_isTVFitModuleLoadDone)
        {
            // Polls at the end of each frame, rather than every fixed update as LoadGameRoot does.
            yield return new WaitForEndOfFrame();
        }
    }

    private void LoadTVFitModuleDone(AssetItem loadItem)
    {
        if (loadItem.AssetStage == EASSETSTAGE.FINISH)
        {
            // 获取资源
            GameObject loadObj = loadItem.AssetObjectDic["TVFit"] as GameObject;

            // 实例化对象
            GameObject go = GameObject.Instantiate(loadObj) as GameObject;
            GameObjectTool.ReplaceNameWithoutClone(go);
            // Unlike the game root, the TV-fit instance is not parented under this object.
            _isTVFitModuleLoadDone = true;
            ResourcesManager.Instance.UnLoad(loadItem);
        }
        else
        {
            Debug.LogError("Load TVFit Fail");
            // Failure also sets the flag, so startup continues without the TV-fit module.
            _isTVFitModuleLoadDone = true;
        }

    }
}
