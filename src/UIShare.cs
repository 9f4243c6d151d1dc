/*
 * A share sheet. Its intent extras, keyed by the public constants, supply the share type, the
 * text, the links and the entry way. Each platform button builds a ShareContent from those values
 * and hands it to ShareManager, and it also logs an analytics event tagged with the entry way. The
 * window closes itself when the share result broadcast reports success. While it is visible, the
 * GameRest timer is paused; it resumes on stop.
 */
using UnityEngine;
using UnityFramework;

public class UIShare : UIBase
{
    /// <summary>
    /// Extra keys that callers use when they put values into this window's intent. LINK is stored
    /// under the key "url".
    /// </summary>
    public const string TYPE = "type";
    public const string TITLE = "title";
    public const string DESC = "desc";
    public const string LINK = "url";
    public const string IMG_URL = "imgUrl";
    public const string LOCAL_PIC_URL = "localPicUrl";
    public const string ENTER_WAY = "enterWay";

    [SerializeField]
    private UIButton _btnClose;
    [SerializeField]
    private UIButton _btnWechat;
    [SerializeField]
    private UIButton _btnMoment;
    [SerializeField]
    private UIButton _btnQQ;
    [SerializeField]
    private UIButton _btnQZone;

    private EShareType _shareType;
    private string _title;
    private string _desc;
    private string _url;
    private string _imgUrl;
    private string _localPicUrl;
    private string _enterWay;

    public override void OnCreate()
    {
        base.OnCreate();
        _btnClose.SetClickCallback(OnBtnCloseClick);
        _btnWechat.SetClickCallback(OnBtnWechatClick);
        _btnMoment.SetClickCallback(OnBtnMomentClick);
        _btnQQ.SetClickCallback(OnBtnQQClick);
        _btnQZone.SetClickCallback(OnBtnQZoneClick);
        // The share result comes back as a broadcast carrying a bool and is handled by
        // OnShareBack.
        BroadcastManager.AddListener<bool>((ushort)EBROADCASTTYPE.SHARE_CALL_BACK, OnShareBack);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _btnClose.RemoveClickCallback(OnBtnCloseClick);
        _btnWechat.RemoveClickCallback(OnBtnWechatClick);
        _btnMoment.RemoveClickCallback(OnBtnMomentClick);
        _btnQQ.RemoveClickCallback(OnBtnQQClick);
        _btnQZone.RemoveClickCallback(OnBtnQZoneClick);
        BroadcastManager.RemoveListener<bool>((ushort)EBROADCASTTYPE.SHARE_CALL_BACK, OnShareBack);
    }

    public override void OnVisible()
    {
        base.OnVisible();
        // Pauses the GameRest timer while the share sheet is on screen; OnStop starts it again.
        GameRest.Instance.RunTimer = false;
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);
        // Each field is overwritten only when its key is present, so on the same instance a
        // missing key keeps the value from an earlier intent.
        if (intent.ExistExtra(TYPE))
        {
            _shareType = (EShareType)intent.GetExtra(TYPE);
        }
        if (intent.ExistExtra(TITLE))
        {
            _title = (string)intent.GetExtra(TITLE);
        }
        if (intent.ExistExtra(DESC))
        {
            _desc = (string)intent.GetExtra(DESC);
        }
        if (intent.ExistExtra(LINK))
        {
            _url = (string)intent.GetExtra(LINK);
        }
        if (intent.ExistExtra(IMG_URL))
        {
            _imgUrl = (string)intent.GetExtra(IMG_URL);
        }
        if (intent.ExistExtra(LOCAL_PIC_URL))
        {
            _localPicUrl = (string)intent.GetExtra(LOCAL_PIC_URL);
        }
        if (intent.ExistExtra(ENTER_WAY))
        {
            _enterWay = (string)intent.GetExtra(ENTER_WAY);
        }
    }

    public override void OnStop()
    {
        base.OnStop();
        GameRest.Instance.RunTimer = true;
    }

    public override void OnBackPressed()
    {
        OnBtnCloseClick();
    }

    private void SetBtns()
    {
        // Each button pair is shown only when its app's package is installed. When neither package
        // is found the sheet closes itself.
        bool isInstalledWeChat = DeviceEventHandle.Instance.IsInstalledPackage("com.tencent.mm");
        bool isInstalledqq = DeviceEventHandle.Instance.IsInstalledPackage("com.tencent.mobileqq");
        _btnWechat.gameObject.SetActive(isInstalledWeChat);
        _btnMoment.gameObject.SetActive(isInstalledWeChat);
        _btnQQ.gameObject.SetActive(isInstalledqq);
        _btnQZone.gameObject.SetActive(isInstalledqq);

        if (!isInstalledWeChat && !isInstalledqq)
        {
            UIManager.Instance.CloseUI(EUITYPE.Share);
        }
    }

    private void OnBtnCloseClick()
    {
        UIManager.Instance.CloseUI(EUITYPE.Share);
    }

    private void OnBtnWechatClick()
    {
        Share(ESharePlatform.WeChat);
        // The share call and the analytics event are separate, so the event is logged whether the
        // share succeeds or not.
        SendUmengEvent("微信");
    }

    private void OnBtnMomentClick()
    {
        Share(ESharePlatform.WeChatMoments);
        SendUmengEvent("朋友圈");
    }

    private void OnBtnQQClick()
    {
        Share(ESharePlatform.QQ);
        SendUmengEvent("QQ");
    }

    private void OnBtnQZoneClick()
    {
        Share(ESharePlatform.QQZone);
        SendUmengEvent("QQ空间");
    }

    private void Share(ESharePlatform platform)
    {
        // Only web-page and image shares are handled; any other type sends nothing.
        if (EShareType.WebPage == _shareType)
        {
            ShareByWebPage(platform);
        }
        else if (EShareType.Image == _shareType)
        {
            ShareByImg(platform);
        }
    }

    private void ShareByWebPage(ESharePlatform platform)
    {
        ShareContent content = new ShareContent();
        content.SetShareType(EShareType.WebPage);
        content.SetTitle(_title);
        content.SetDescribe(_desc);
        content.SetImageUrl(_imgUrl);
        content.SetUrl(_url);
        ShareManager.Instance.Share(platform, content);
    }

    private void ShareByImg(ESharePlatform platform)
    {
        // An image share needs a local file path, so without one nothing is shared and only an
        // error is logged.
        if (!string.IsNullOrEmpty(_localPicUrl))
        {
            ShareContent content = new ShareContent();
            content.SetShareType(EShareType.Image);
            content.SetImagePath(_localPicUrl);
            ShareManager.Instance.Share(platform, content);
        }
        else
        {
            Debug.LogError("[UIShare]分享图片本地地址为空");
        }
    }

    private void OnShareBack(bool hasShared)
    {
        // A failed or cancelled share leaves the sheet open, so the user can pick another
        // platform.
        if (hasShared)
        {
            UIManager.Instance.CloseUI(EUITYPE.Share);
        }
    }

    private void SendUmengEvent(string sharePlatform)
    {
        // No event is sent when no entry way was given or when it matches neither known value.
        if (string.IsNullOrEmpty(_enterWay))
        {
            return;
        }
        if (_enterWay.Equals("share_we"))
        {
            UmengHandle.Instance.Event(UmengEvent.share_we, sharePlatform);
        }
        else if (_enterWay.Equals("share_study"))
        {
            UmengHandle.Instance.Event(UmengEvent.share_study, sharePlatform);
        }
    }
}
