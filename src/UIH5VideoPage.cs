/*
 * Shows the teaching-video list in a native web view and acts on the reply the page sends back.
 * Each OnVisible builds the URL with an encoded login token or device id, subscribes to
 * PlatformCall before asking the native side to show the view, and handles a teaching_video reply
 * by opening the buy or login page. If the app resumes without a reply, the page closes itself.
 */
using UnityEngine;
using UnityFramework;
using System.Collections;

public class UIH5VideoPage : UIBase
{
    private bool _hasCallbacked;

    public override void OnVisible()
    {
        base.OnVisible();
        OpenPage();
    }


    public override void OnBackPressed()
    {
    }

    void OnApplicationPause(bool focus)
    {
        // Unity passes false when the application resumes; the 0.2 s wait lets a reply delivered
        // right after resuming set _hasCallbacked first.
        if (!focus)
        {
            StartCoroutine(IE_AutoClose());
        }
    }
    IEnumerator IE_AutoClose()
    {
        yield return new WaitForSeconds(0.2f);
        if (!_hasCallbacked)
        {
            BroadcastManager.RemoveListener<string>((ushort)EBroadcast.PlatformCall, OnPlatformCallback);
            UIManager.Instance.CloseUI(EUITYPE.H5VideoPage);
        }
   
    }

    void OpenPage()
    {
        string baseUrl = ProxyNetData.Instance.GetTeachingVideoUrl();
        System.Text.StringBuilder url = new System.Text.StringBuilder(baseUrl);

        // Logged-in players are identified by their encrypted PAuth and others by the encrypted
        // device UUID; either is appended to the base URL with a leading &.
        if (ProxyPlayer.Instance.IsLogin)
        {
            string tokenString = CmdRequestData.AESEncryptAndEncode(ProxyPlayer.Instance.CurrentUserInfo.PAuth);
            url.Append("&pauth=" + tokenString);
        }
        else
        {
            string deviceString = CmdRequestData.AESEncryptAndEncode(DeviceEventHandle.Instance.GetDeviceUUID());
            url.Append("&device_id=" + deviceString);
        }
        string finalUrl = url.ToString();
        
        Debug.Log("打开视频列表页：" + baseUrl);
        BroadcastManager.AddListener<string>((ushort)EBroadcast.PlatformCall, OnPlatformCallback);
        DeviceEventHandle.Instance.CallFunction("ShowWebView", finalUrl, "", 7);
    }

    void OnPlatformCallback(string result)
    {
        XMDebug.Log("平台回调：" + result);

        Hashtable jsonHt = MiniJSON.jsonDecode(result) as Hashtable;
        string msgType = jsonHt["msg_type"] as string;
        // Replies of any other type are ignored and leave the listener registered.
        if (msgType.Equals("teaching_video"))
        {
            _hasCallbacked = true;
            BroadcastManager.RemoveListener<string>((ushort)EBroadcast.PlatformCall, OnPlatformCallback);
            string action = jsonHt["result"] as string;
            // The network check runs after unsubscribing, so even an offline reply ends the page;
            // any action other than buy or login just closes it.
            if (!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                UIManager.Instance.CloseUI(EUITYPE.H5VideoPage);
                return;
            }
            if (action.Equals("buy")) {
                UIIntent intent = new UIIntent(EUITYPE.BuyPage);
                intent.PutExtra("needLock", true);
                intent.PutExtra("enterWay", EPAYMENTENTERWAY.VideoTeach);
                UIManager.Instance.OpenUI(intent);
            }
            else if(action.Equals("login"))
            {
                LoginManager.Instance.OpenLoginPage();
            }
            UIManager.Instance.CloseUI(EUITYPE.H5VideoPage);
        }
    }
}
