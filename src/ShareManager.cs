/*
 * Starts a share through the native layer and turns the native reply into game broadcasts. Share
 * checks three things in order: that content is present, that the target platform's client package
 * is installed, and that the network is available. Each failed check broadcasts
 * Global_ShowNagivation with false and returns before the native call. Replies arrive on the
 * DeviceEvent broadcast, which PermissionManager also listens to, so OnShareResultHandler acts
 * only on messages whose msg_type is share. The listener is added in OnSingletonInit and removed
 * in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using UnityFramework;

/**
 * 【分享管理器】 
 * 
 */
[MonoSingletonPath("[Share]/ShareManager")]
public class ShareManager : MonoBehaviour, ISingleton
{
    private static ShareManager _instance;
    public static ShareManager Instance
    {
        get
        {
            return MonoSingletonProperty<ShareManager>.Instance;
        }
    }
	
    /**
     * 【ISingleton接口】 初始化
     */
    public void OnSingletonInit()
    {
        // Subscribes once, when the singleton is created. OnDestroy removes the same handler, so a
        // destroyed manager receives no more replies.
        BroadcastManager.AddListener<string>(PublicEvent.DeviceEvent, OnShareResultHandler);
    }

    void OnDestroy()
    {
        BroadcastManager.RemoveListener<string>(PublicEvent.DeviceEvent, OnShareResultHandler);
    }

    /// <summary>
    /// 分享
    /// </summary>
    /// <param name="platform">ESharePlatform.QQ.</param>
    /// <param name="content">_shareContent.</param>
    public void Share(ESharePlatform platform, ShareContent content)
    {
        //分享中将导航栏调出
        
        if (content == null)
        {
        	Debug.LogWarning("分享内容为空");
            BroadcastManager.Broadcast<bool>(PublicEvent.Global_ShowNagivation, false);
            return;
        }
        
        //如果分享到QQ或QQ空间则要判断QQ是否安装
        if (platform == ESharePlatform.QQ || platform == ESharePlatform.QQZone)
        {
            // Each pair of platforms requires its own client package. A missing package shows a
            // toast through the native layer and stops the share.
            if (!DeviceEventHandle.Instance.IsInstalledPackage
                    ("com.tencent.mobileqq")) {
                DeviceEventHandle.Instance.CallFunction("MakeToast", "请安装QQ客户端");
                BroadcastManager.Broadcast<bool>(PublicEvent.Global_ShowNagivation, false);
                return;
            }
        }
        if (platform == ESharePlatform.WeChat || platform == ESharePlatform.WeChatMoments)
        {
            if (!DeviceEventHandle.Instance.IsInstalledPackage
                    ("com.tencent.mm")) {
                DeviceEventHandle.Instance.CallFunction("MakeToast", "请安装微信客户端");
                BroadcastManager.Broadcast<bool>(PublicEvent.Global_ShowNagivation, false);
                return;
            }
        }
        // The network is checked after the package checks, so a missing client is reported even
        // when offline.
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            BroadcastManager.Broadcast<bool>(PublicEvent.Global_ShowNagivation, false);
            return;
        }
        string platformStr = SharePlatform2String(platform);
        string contentStr = content.ToJson();
        Debug.Log("发起分享：" + contentStr);
        // The outcome comes back later through OnShareResultHandler, not as a return value from
        // this call.
        DeviceEventHandle.Instance.CallFunction("Share", platformStr, contentStr);
    }

    private void OnShareResultHandler(string result)
    {
        Debug.Log("收到分享回调");
        Hashtable table = MiniJSON.jsonDecode(result) as Hashtable;
        if(table == null)
        {
            Debug.LogWarning("Json数据解析失败");
            return;
        }

        // Every DeviceEvent message passes through here, including permission replies, so anything
        // whose type is not share is ignored.
        if(!((string)table["msg_type"]).Equals("share"))
        {
            return;
        }

        string shareState = (string)table["share_state"];
        string platform = (string)table["platform"];
        // Global_ShowNagivation true is broadcast for every share reply, before the state is
        // examined.
        BroadcastManager.Broadcast<bool>(PublicEvent.Global_ShowNagivation, true);
        // State "1" reports success. States "2" and "3" both send SendShareResult false and differ
        // only in their logging. Any other value sends no SendShareResult at all.
        if(shareState.Equals("1"))
        {
            print("share successfully - share result :");
            print(MiniJSON.jsonEncode(result));
            Debug.Log("分享成功");
            BroadcastManager.Broadcast<bool>(PublicEvent.SendShareResult, true);
        }
        else if(shareState.Equals("2"))
        {
            Debug.Log("分享失败");
            BroadcastManager.Broadcast<bool>(PublicEvent.SendShareResult, false);
        }
        else if(shareState.Equals("3"))
        {
            print("cancel !" + platform + ":OnShareResultHandler");
            Debug.Log("分享取消");
            BroadcastManager.Broadcast<bool>(PublicEvent.SendShareResult, false);
        }
    }

    //分享平台转换成字符串
    private string SharePlatform2String(ESharePlatform platform)
    {
        // These names are what the native Share call receives. An unmapped platform logs a warning
        // and still goes out as an empty string.
        switch (platform)
        {
            case ESharePlatform.QQ:
                return "QQ";
            case ESharePlatform.QQZone:
                return "QQZone";
            case ESharePlatform.WeChat:
                return "WeChat";
            case ESharePlatform.WeChatMoments:
                return "WeChatMoments";
            default:
                Debug.LogWarning("平台类型错误，请检查");
                return "";
        }
    }
}
