/*
 * Drives an about-us screen. Every time the object is enabled, Refresh rewrites the texts, hides
 * the ad and shrinks the scroll content. It then fills the descriptions and an ad from
 * parent-center data, and shows the share and more-app buttons according to navigation switches.
 * Button callbacks and the back-event listener are added in Awake and removed in OnDestroy, paired
 * through one flag. The ad picture loads asynchronously, and only its callback grows the content
 * and reveals the ad button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class AboutUsPage : MonoBehaviour
{
    /// <summary>
    /// Heights for the scroll content. The smaller one is applied at the start of every refresh,
    /// and the larger one only after an ad picture has arrived.
    /// </summary>
    private const int CONTENT_HEIGHT_INCLUDEAD = 1770;
    private const int CONTENT_HEIGHT_NOAD = 1528;
    /// <summary>
    /// Broadcast id of the system back event this page listens to.
    /// </summary>
    private const ushort SystemBackEvent = 1004;

    [SerializeField] private UIButton _btnIOS;
    [SerializeField] private UIButton _btnShare;
    [SerializeField] private UIButton _btnMoreAPP;
    [SerializeField] private UIButton _btnAD;
    [SerializeField] private UIButton _btnWechat;
    [SerializeField] private UIButton _btnPhone;
    [SerializeField] private UIButton _btnGZH;
    [SerializeField] private UIButton _btnAgreement;
    [SerializeField] private UIButton _btnPrivacy;
    [SerializeField] private Text _txtAPPName;
    [SerializeField] private Text _txtAPPDesc;
    [SerializeField] private Text _txtCompanyDesc;
    [SerializeField] private Text _txtWechat;
    [SerializeField] private Text _txtPhone;
    [SerializeField] private Text _txtGZH;
    [SerializeField] private RawImage _imgAD;
    [SerializeField] private RectTransform _contentRT;
    [SerializeField] private ScrollRect _scroller;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so OnDestroy removes only the callbacks that Awake
    /// actually added.
    /// </summary>
    private bool _isAddListener = false;
    /// <summary>
    /// Ad chosen by the latest refresh, used by the ad button click. It is reset to null at the
    /// start of each refresh so an earlier ad is not reused when none applies now.
    /// </summary>
    private NetAdInfo _ad = null;

    #region 生命周期

    private void Awake ()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnIOS.SetClickCallback(OnBtnIOSClick);
            _btnShare.SetClickCallback (OnBtnShareClick);
            _btnMoreAPP.SetClickCallback (OnBtnMoreAppClick);
            _btnAD.SetClickCallback (OnBtnADClick);
            _btnWechat.SetClickCallback (OnBtnWechatClick);
            _btnPhone.SetClickCallback (OnBtnPhoneClick);
            _btnGZH.SetClickCallback (OnBtnGZHClick);
            _btnAgreement.SetClickCallback (OnBtnAgreementClick);
            _btnPrivacy.SetClickCallback (OnBtnPrivacyClick);
            BroadcastManager.AddListener (SystemBackEvent, OnBackPressed);
        }

    }

    private void OnDestroy ()
    {        
        if (_isAddListener)
        {
            _btnIOS.RemoveClickCallback(OnBtnIOSClick);
            _btnShare.RemoveClickCallback (OnBtnShareClick);
            _btnMoreAPP.RemoveClickCallback (OnBtnMoreAppClick);
            _btnAD.RemoveClickCallback (OnBtnADClick);
            _btnWechat.RemoveClickCallback (OnBtnWechatClick);
            _btnPhone.RemoveClickCallback (OnBtnPhoneClick);
            _btnGZH.RemoveClickCallback (OnBtnGZHClick);
            _btnAgreement.RemoveClickCallback (OnBtnAgreementClick);
            _btnPrivacy.RemoveClickCallback (OnBtnPrivacyClick);
            BroadcastManager.RemoveListener (SystemBackEvent, OnBackPressed);
            _isAddListener = false;
        }
    }

    private void OnEnable ()
    {
        // Because Refresh runs on every enable, the page shows the current parent-center and
        // navigation data each time it appears.
        Refresh();
    }

    private void OnBackPressed ()
    {
        // Every listener receives the broadcast, so only an active page reacts. It opens the main
        // menu, and the settings UI is closed from inside the open callback.
        if(this.gameObject.activeSelf)
        {
            UIManager.Instance.OpenUI(EUITYPE.MainMenu, (ui) =>
            {
                UIManager.Instance.CloseUI(EUITYPE.Setting);
            });
        }
    }

    #endregion
    private void Refresh ()
    {

        _txtAPPName.text = "示例数学（v" + Application.version + "）";
        _txtWechat.text = "13800000000";
        _txtPhone.text = "400 000 0000";
        _txtGZH.text = "示例乐园";
        // The ad is reset to hidden with the shorter content height; OnADImgLoadDone undoes this
        // only if a picture arrives.
        _btnAD.gameObject.SetActive (false);
        _contentRT.sizeDelta = new Vector2(_contentRT.sizeDelta.x, CONTENT_HEIGHT_NOAD);
        _ad = null;
        // 家长中心信息
        if(ProxyNetData.Instance.ParentCenterInited)
        {
            ParentCenterInfo pcInfo = ProxyNetData.Instance.ParentCenterInfo;
            //app信息
            if (!string.IsNullOrEmpty(pcInfo.AppDesc))
            {
                // Each description keeps its previous text when the server value is null or empty.
                _txtAPPDesc.text = pcInfo.AppDesc;
            }
            // 公司信息
            if(!string.IsNullOrEmpty(pcInfo.CompanyDesc))
            {
                _txtCompanyDesc.text = pcInfo.CompanyDesc;
            }
            EUSERTYPE userType = ProxyPlayer.Instance.CurrentUserType;
            // The ad depends on the current user type. When one exists, its picture is fetched and
            // handed to OnADImgLoadDone.
            _ad = pcInfo.GetAboutUsAD(userType);
            if(_ad != null)
            {
                _ad.GetPic(OnADImgLoadDone);
            }
        }
        // 家长中心底部导航
        if(ProxyNetData.Instance.NavigationInited)
        {
            _btnIOS.gameObject.SetActive(false);
            // Share and more-app visibility follow server switches. Without navigation data, all
            // three buttons stay hidden.
            _btnShare.gameObject.SetActive(ProxyNetData.Instance.NavigationInfo.ParentAboutUsShare.Switch);
            _btnMoreAPP.gameObject.SetActive(ProxyNetData.Instance.NavigationInfo.ParentAboutUsMoreAPP.Switch);
        }else
        {
            _btnIOS.gameObject.SetActive(false);
            _btnShare.gameObject.SetActive(false);
            _btnMoreAPP.gameObject.SetActive(false);
        }
        // Returns the scroll view to the top; in ScrollRect's normalized range, 1 is the top edge.
        _scroller.verticalNormalizedPosition = 1f;
    }

    private void OnADImgLoadDone (Texture2D pic)
    {
        // A null picture leaves the ad hidden. Checking _imgAD skips the update if the image
        // component is gone by the time the load finishes.
        if (pic != null && _imgAD != null)
        {
            _imgAD.texture = pic;
            _contentRT.sizeDelta = new Vector2 (_contentRT.sizeDelta.x, CONTENT_HEIGHT_INCLUDEAD);
            _btnAD.gameObject.SetActive (true);
        }
    }

    private void OnBtnADClick ()
    {
        // 跳转
        if (_ad != null)
        {
            _ad.OnAdClick ();
        }
    }

    private void OnBtnIOSClick ()
    {
     
    }

    private void OnBtnShareClick ()
    {
        // 跳转
        ShareInfo si = ProxyNetData.Instance.NavigationInfo.ParentAboutUsShare;
        // Opens the share UI with a web-page share built from the server's about-us share settings
        // and a fixed enter-way tag.
        UIIntent intent = new UIIntent (EUITYPE.Share);
        intent.PutExtra ("type", EShareType.WebPage);
        intent.PutExtra ("title", si.Title);
        intent.PutExtra ("desc", si.Desc);
        intent.PutExtra ("url", si.Link);
        intent.PutExtra ("imgUrl", si.ImgUrl);
        intent.PutExtra ("enterWay", "share_we");
        UIManager.Instance.OpenUI (intent);
    }

    private void OnBtnMoreAppClick ()
    {
        // 跳转
        if (!CmdNetStageWarring.CheckNetStage())
        {
            // Network-dependent actions stop here with a toast when there is no connection.
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        SwitchInfo si = ProxyNetData.Instance.NavigationInfo.ParentAboutUsMoreAPP;
        DeviceEventHandle.Instance.CallFunction("ShowWebView", si.Url, si.Title);
    }

    private void OnBtnWechatClick ()
    {
        // Copies the same value that Refresh writes into _txtWechat, so the two literals must
        // change together.
        DeviceEventHandle.Instance.CopyTextToClipboard("13800000000");
        CommonUtil.ShowToast("已复制微信客服到剪贴板");
    }

    private void OnBtnPhoneClick ()
    {
        DeviceEventHandle.Instance.CopyTextToClipboard("400 000 0000");
        CommonUtil.ShowToast("已复制客服电话到剪贴板");
    }

    private void OnBtnGZHClick ()
    {
        DeviceEventHandle.Instance.CopyTextToClipboard("示例乐园");
        CommonUtil.ShowToast("已复制微信公众号到剪贴板");
    }

    private void OnBtnAgreementClick ()
    {
        // 跳转
        if(!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        DeviceEventHandle.Instance.CallFunction("ShowWebView", ProxyNetData.Instance.GetAgreementUrl(), "", 3);
    }

    private void OnBtnPrivacyClick ()
    {
        // 跳转
        if(!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        DeviceEventHandle.Instance.CallFunction ("ShowWebView", ProxyNetData.Instance.GetPrivacyUrl (), "", 3);
    }
}
