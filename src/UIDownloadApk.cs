/*
 * Shows the app update prompt and drives the download flow. CheckNeedUpdate compares the server
 * version with the local one and decides between no prompt, an optional update capped at three
 * showings a day, or a forced update. AskForUpdate keeps that decision in static state, counts the
 * showing and opens the window, whose appear callback sets texts and buttons. OK checks the
 * network and, on Wi-Fi or after the user confirms mobile data, asks the device layer to open the
 * download page. Device broadcasts then record a download click and react to returning from that
 * page, either showing a waiting indicator on a forced update or closing and moving on to login.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIDownloadApk : UIBase
{
    //已显示过弹窗提示的检测次数
    private const string _apkSaveKey = "apkLenghtSaveKey";
    /// <summary>
    /// Prefix of the PlayerPrefs key that TodayShowedTimes combines with today's short date string,
    /// giving one counter per day.
    /// </summary>
    private const string _showDownLoadTimesKey = "showDownLoadTimesKey";

    [SerializeField]
    private Button _cancelBtn;
    [SerializeField]
    private Text _cancelBtnText;
    [SerializeField]
    private Button _okBtn;
    [SerializeField]
    private Text _okBtnText;
    [SerializeField]
    private GameObject _waitObj;
    [SerializeField]
    private Button _closeBtn;
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Text _content;

    /// <summary>
    /// none shows nothing; normalUpdate can be dismissed; forceUpdate has no close button and its
    /// cancel button exits the app.
    /// </summary>
    public enum EAPKUPDATESTATE
    {
        none,
        normalUpdate,
        forceUpdate
    }

    /// <summary>
    /// Set by DownloadClicked when the device reports a download_app event, and read by
    /// DownloadPageReturn on a forced update.
    /// </summary>
    private bool _downLoadClicked;
    /// <summary>
    /// Static because AskForUpdate sets it before the window exists, and the appear callback and
    /// the instance button handlers read it later.
    /// </summary>
    private static EAPKUPDATESTATE _askState;
    private EAPKUPDATESTATE _updateState;
    /// <summary>
    /// Set only through OnDownloadApkWindowAppear; OnMobileNetWindowCancelClick acts only when it
    /// is normalUpdate.
    /// </summary>
    public EAPKUPDATESTATE UpdateState
    {
        get { return _updateState; }
        set { _updateState = value; }
    }

    /// <summary>
    /// Removes the two broadcast listeners added in OnCreate so a closed window no longer receives
    /// device events.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        BroadcastManager.RemoveListener<string>((ushort)EBROADCAST.DeviceEvent, DownloadClicked);
        BroadcastManager.RemoveListener((ushort)EBROADCAST.DownLoadReturn, DownloadPageReturn);
    }

    #region 回调
    public override void OnCreate()
    {
        base.OnCreate();
        _okBtn.onClick.AddListener(OnOKBtnClick);
        _cancelBtn.onClick.AddListener(OnCancelBtnClick);
        _closeBtn.onClick.AddListener(OnCancelBtnClick);
        //监听点击下载
        BroadcastManager.AddListener<string>((ushort)EBROADCAST.DeviceEvent, DownloadClicked);
        //监听下载页面返回按钮
        BroadcastManager.AddListener((ushort)EBROADCAST.DownLoadReturn, DownloadPageReturn);
    }

    public override void OnVisible()
    {
        base.OnVisible();
        Refresh();
    }

    /// <summary>
    /// The back key is ignored, so the window reacts only to its buttons and the broadcast
    /// handlers.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    #endregion

    #region 设置元素
    public void SetCancelBtnText(string str)
    {
        _cancelBtnText.text = str;
        _cancelBtn.gameObject.SetActive(true);
    }

    public void SetOkBtnText(string str)
    {
        _okBtnText.text = str;
        _okBtn.gameObject.SetActive(true);
    }

    public void SetTitle(string title)
    {
        // Turns the literal text "/r/n" into a line break, e.g. "a/r/nb" shows as two lines; the
        // title must not be null because Replace is called on it.
        title = title.Replace("/r/n", "\n");
        _titleText.text = title;
        _titleText.gameObject.SetActive(true);
    }

    public void SetContent(string str, int size = 30, TextAnchor alignment = TextAnchor.MiddleCenter)
    {
        str = str.Replace("/r/n", "\n");
        _content.text = str;
        _content.fontSize = size;
        _content.alignment = alignment;
        _content.gameObject.SetActive(true);
    }

    public void SetCloseBtnActive(bool bo)
    {
        _closeBtn.gameObject.SetActive(bo);
    }

    #endregion

    #region 逻辑部分
    private void Refresh()
    {
    }

    public void PrepareLoad()
    {
        // No network shows an error tip, Wi-Fi starts at once, and any other network type first
        // asks about mobile data charges.
        if (DeviceManager.Instance.NetworkState == ENETWORKTYPE.NONE)
        {
            ShowNoneNetworkTipWindow();
        }
        else if (DeviceManager.Instance.NetworkState == ENETWORKTYPE.WIFI)
        {
            BeginLoad();
        }
        else
        {
            ShowMobileNetWorkTipWindow();
        }
    }

    private void BeginLoad()
    {
        VerUpInfo upInfo = ProxyNetData.Instance.VerUpInfo;
        // The download itself runs in the device layer's web view opened at the server-provided
        // URL; this class learns of it only through the DeviceEvent and DownLoadReturn broadcasts.
        DeviceEventHandle.Instance.CallFunction("ShowWebView", upInfo.URL, "新版本更新", 0);
    }

    /// <summary>
    /// Used after the user agrees to mobile data, so only a lost connection stops the download here
    /// and the charge prompt is not shown again.
    /// </summary>
    private void ShouldBeginReload()
    {
        if (DeviceManager.Instance.NetworkState == ENETWORKTYPE.NONE)
        {
            ShowNoneNetworkTipWindow();
            return;
        }
        else
        {
            BeginLoad();
        }
    }


    private void ShowMobileNetWorkTipWindow()
    {
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType",TipWindowType.Normal);
        intent.PutExtra("title", "流量提示!");
        intent.PutExtra("content", "当前为非WiFi网络环境，更新下载可能产生费用，建议连接WiFi后下载。");

        Callback callback = delegate()
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            OnMobileNetWindowCancelClick();
        };

        // The OK slot is labelled as cancel and the cancel slot as continue download; OK and the
        // close button share the callback that stops.
        intent.PutExtra("btnOkName", "取消");
        intent.PutExtra("btnOkCallback", callback);
        intent.PutExtra("btnCloseCallback", callback);

        intent.PutExtra("btnCancelName", "继续下载");
        Callback cancelCallback = delegate()
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            ShouldBeginReload();
        };
        intent.PutExtra("btnCancelCallback", cancelCallback);
        UIManager.Instance.OpenUI(intent);
    }

    private void OnMobileNetWindowCancelClick()
    {
        // Only an optional update closes the window and goes on to login; on a forced update the
        // window stays so the user can try again.
        if (UpdateState == EAPKUPDATESTATE.normalUpdate)
        {
            BroadcastManager.Broadcast((ushort) EBROADCAST.GotoLoginAfterUpdate);
            UIManager.Instance.CloseUI(this);
        }
    }

    private void ShowNoneNetworkTipWindow()
    {
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType",TipWindowType.Normal);
        intent.PutExtra("content", "更新不成功\n请检查网络是否正常哦~");

        Callback callback = delegate()
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);

            // After the tip, an optional update gives up and goes on to login, while a forced
            // update keeps the prompt open.
            if (ProxyNetData.Instance.VerUpInfo.Force == false)
            {
                UIManager.Instance.CloseUI(EUITYPE.DownloadApk);
                BroadcastManager.Broadcast((ushort) EBROADCAST.GotoLoginAfterUpdate);
            }
        };

        intent.PutExtra("btnOkName", "好的");
        intent.PutExtra("btnOkCallback", callback);
        UIManager.Instance.OpenUI(intent);
    }

    private void DownloadClicked(string result)
    {
        UnityEngine.Debug.Log("收到点击下载回调");
        // Results that are not a JSON object are logged and dropped, and other msg_type values are
        // ignored, so only a download click sets the flag.
        Hashtable ht = MiniJSON.jsonDecode(result) as Hashtable;
        if (ht == null)
        {
            UnityEngine.Debug.LogWarning("Json数据解析失败");
            return;
        }
        string msgType = (string) (ht["msg_type"]);
        if (!msgType.Equals("download_app"))
            return;
        _downLoadClicked = true;
    }

    private void DownloadPageReturn()
    {
        // On a forced update the window stays open; if download was clicked, the OK button is
        // swapped for the wait indicator at the same position, otherwise nothing changes so the
        // user can tap OK again.
        if (_askState == EAPKUPDATESTATE.forceUpdate)
        {
            if (_downLoadClicked)
            {
                _okBtn.gameObject.SetActive(false);
                _waitObj.transform.position = _okBtn.transform.position;
                _waitObj.SetActive(true);
            }
        }
        else
        {
            // An optional update closes after returning from the download page whether or not
            // download was clicked.
            UIManager.Instance.CloseUI(EUITYPE.DownloadApk);
            BroadcastManager.Broadcast((ushort) EBROADCAST.GotoLoginAfterUpdate);
        }
    }

    public static EAPKUPDATESTATE CheckNeedUpdate(string version, bool isForce)
    {
        EAPKUPDATESTATE state = EAPKUPDATESTATE.none;
        if (!string.IsNullOrEmpty(version) && !string.IsNullOrEmpty(ConfigManager.Instance.Version))
        {
            bool haveUpdate = false;
            string[] serverV = version.Split('.');
            string[] currentV = ConfigManager.Instance.Version.Split('.');
            // Compares numeric segments from left to right, stopping at the first difference:
            // "1.3.0" against "1.2.9" finds 3 > 2 and reports an update. A server version with
            // extra segments beyond equal ones counts as newer ("1.2.5" against "1.2"), while
            // "1.2" against "1.2.5" does not. Every segment must be an integer, since int.Parse
            // throws otherwise.
            for (int i = 0; i < serverV.Length; i++)
            {
                if (i < currentV.Length)
                {
                    if (int.Parse(serverV[i]) > int.Parse(currentV[i]))
                    {
                        haveUpdate = true;
                        break;
                    }
                    else if (int.Parse(serverV[i]) < int.Parse(currentV[i]))
                    {
                        haveUpdate = false;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    haveUpdate = true;
                }
            }

            if (haveUpdate)
            {
                if (isForce)
                {
                    state = EAPKUPDATESTATE.forceUpdate;
                }
                else
                {
                    state = EAPKUPDATESTATE.normalUpdate;
                    // Optional updates stop prompting once three showings are counted today;
                    // forced updates ignore the count. The call with no increment only reads the
                    // count and writes it back unchanged.
                    if (TodayShowedTimes() >= 3)
                    {
                        state = EAPKUPDATESTATE.none;
                    }
                }
            }
        }

        return state;
    }

    private void DeleteApkLowerThan(string version)
    {
        FileTool.CreateDirectory(Define_Path.ApkPath);
        DirectoryInfo apkDir = new DirectoryInfo(Define_Path.ApkPath);
        FileInfo[] apks = apkDir.GetFiles();
        for (int i = 0; i < apks.Length; i++)
        {
            // A file is kept as soon as one segment is greater than the segment at the same
            // position in version, or when it has more segments; otherwise it is deleted, so
            // "2.1.0.apk" is removed for "2.1.0" and "2.2.0.apk" is kept.
            if (apks[i].Name.Contains(".apk"))
            {
                string[] apkVersion = apks[i].Name.Replace(".apk", "").Split('.');
                string[] matchVersion = version.Split('.');
                bool shouldDelete = true;
                for (int j = 0; j < apkVersion.Length; j++)
                {
                    if (matchVersion.Length > j)
                    {
                        if (int.Parse(apkVersion[j]) > int.Parse(matchVersion[j]))
                        {
                            shouldDelete = false;
                            break;
                        }
                        else if (int.Parse(apkVersion[j]) <= int.Parse(matchVersion[j]))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        shouldDelete = false;
                    }
                }

                if (shouldDelete)
                {
                    apks[i].Delete();
                }
            }
        }
    }
#endregion

    #region 静态入口
    public static void AskForUpdate(EAPKUPDATESTATE state)
    {
        _askState = state;
        // Counts this showing before opening the window, which is what the daily limit in
        // CheckNeedUpdate reads.
        TodayShowedTimes(1);
        UIManager.Instance.OpenUI(EUITYPE.DownloadApk, OnDownloadApkAppear);
    }
    
    public static void OnDownloadApkAppear(UIBase uibase)
    {
        UIDownloadApk ui = uibase as UIDownloadApk;
        if (_askState == EAPKUPDATESTATE.normalUpdate) //普通升级
        {
            // Without intro text, a large centred heading stands alone; with intro text the
            // heading moves to the title and the intro is shown left-aligned at size 30.
            if (string.IsNullOrEmpty(ProxyNetData.Instance.VerUpInfo.Intro))
            {
                ui.SetTitle("");
                ui.SetContent("<size=40>发现新版本</size>");
            }
            else
            {
                ui.SetTitle("发现新版本");
                ui.SetContent(ProxyNetData.Instance.VerUpInfo.Intro, 30 ,TextAnchor.MiddleLeft);
            }
            ui.SetOkBtnText("去更新");
            ui.SetCancelBtnText("取消");
            ui.SetCloseBtnActive(true);
        }
        else
        {
            ui.SetTitle("");
            ui.SetContent("<size=40>发现新版本</size>\n<color=#FF884A>更新版本后才可以继续使用哦</color>");
            ui.SetOkBtnText("去更新");
            ui.SetCancelBtnText("退出应用");
            ui.SetCloseBtnActive(false);
        }
    }
    
    /// <summary>
    /// Both update states go through the same network check and download path.
    /// </summary>
    public void OnOKBtnClick()
    {
        if (_askState == EAPKUPDATESTATE.normalUpdate)
        {
            PrepareLoad();
        }
        else
        {
            PrepareLoad();
        }
    }

    /// <summary>
    /// Also wired to the close button, which only optional updates show.
    /// </summary>
    public void OnCancelBtnClick()
    {
        if (_askState == EAPKUPDATESTATE.forceUpdate)
        {
            CommonUtil.FinishApplication();
        }
        else
        {
            UIManager.Instance.CloseUI(this);
            BroadcastManager.Broadcast((ushort) EBROADCAST.GotoLoginAfterUpdate);
        }
    }

    /// <summary>
    /// Appear callback that copies the requested state to UpdateState and starts the network check
    /// right away, without waiting for the OK button.
    /// </summary>
    public static void OnDownloadApkWindowAppear(UIBase uibase)
    {
        (uibase as UIDownloadApk).UpdateState = _askState;
        (uibase as UIDownloadApk).PrepareLoad();
    }
    #endregion

    #region 记录弹窗显示情况
    /// <summary>
    /// Returns the count stored before adding addTimes, and always writes and saves the new total.
    /// The first AskForUpdate of a day finds no key, stores 1 and returns 0; after three showings a
    /// check reads 3 and suppresses optional updates.
    /// </summary>
    private static int TodayShowedTimes(int addTimes = 0)
    {
        int times = 0;
        string showKey = _showDownLoadTimesKey + DateTime.Now.ToShortDateString();
        if (PlayerPrefs.HasKey(showKey))
        {
            times = PlayerPrefs.GetInt(showKey);
        }

        PlayerPrefs.SetInt(showKey, times + addTimes);
        PlayerPrefs.Save();
        return times;
    }
    #endregion
}
