/*
 * Drives the account screen. Refresh reads the player state, chooses the logged-out or logged-in
 * panel, fills in name, age, sex, ID, login type, phone binding, avatar and course expiry, and
 * requests an optional account ad picture. Refresh runs on enable, after a successful login
 * broadcast, after a user-info broadcast, after logout and after an edit that asks for it. The
 * scroll content height is summed from fixed section heights whenever the visible sections change,
 * including when the ad picture arrives later.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class AccountPage : MonoBehaviour
{
    /// <summary>
    /// Section heights that SetContentHeight adds up. With every section shown the content is 20 +
    /// 300 + 174 + 222 + 20 = 736.
    /// </summary>
    private const int CONTENT_HEIGHT_TOP = 20;

    private const int CONTENT_HEIGHT_BOTTOM = 20;
    private const int CONTENT_HEIGHT_BASE = 300;
    private const int CONTENT_HEIGHT_COUPON = 174; //140+34
    private const int CONTENT_HEIGHT_AD = 222;

    [SerializeField]
    private GameObject _unloginPannel;

    [SerializeField]
    private UIButton _btnLogin;

    [SerializeField]
    private GameObject _loginPannel;

    [SerializeField]
    private UIButton _btnLogout;

    [SerializeField]
    private UIButton _btnEdit;

    [SerializeField]
    private UIButton _btnBind;

    [SerializeField]
    private UIButton _btnUnBind;

    [SerializeField]
    private Text _txtBindPhone;

    [SerializeField]
    private UIButton _btnAD;

    [SerializeField]
    private RawImage _imgAD;

    [SerializeField]
    private HeadDisplayer _headDisplayer;

    [SerializeField]
    private Text _txtUid;

    [SerializeField]
    private Text _txtNick;

    [SerializeField]
    private Text _txtAge;

    [SerializeField]
    private Text _txtSex;

    [SerializeField]
    private Text _txtLoginType;

    [SerializeField]
    private Image _imgLoginType;

    [SerializeField]
    private Sprite[] _loginIcons;

    [SerializeField]
    private RectTransform _infoContentRT;

    [SerializeField]
    private GameObject _payInfoPannel;

    [SerializeField]
    private Text _txtDueDate;

    [SerializeField]
    private UIButton _btnCoupon;

    [SerializeField]
    private RectTransform _contentRT;

    [SerializeField]
    private ScrollRect _scroller;

    [SerializeField]
    private AccountEditPannel _editPannel;

    private bool _isAddListener = false;

    /// <summary>
    /// Ad last chosen by Refresh for the current user type. OnBtnADClick ignores clicks while it is
    /// null.
    /// </summary>
    private NetAdInfo _adInfo;

    void Awake()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnLogin.SetClickCallback(OnBtnLoginClick);
            _btnLogout.SetClickCallback(OnBtnLogoutClick);
            _btnEdit.SetClickCallback(OnBtnEditClick);
            _btnBind.SetClickCallback(OnBtnBindClick);
            _btnUnBind.SetClickCallback(OnBtnUnBindClick);
            _btnCoupon.SetClickCallback(OnBtnCouponClick);
            _btnAD.SetClickCallback(OnBtnADClick);

            // Broadcast listeners stay registered while the page is inactive, so each handler
            // checks gameObject.activeSelf before acting.
            BroadcastManager.AddListener(BroadcastType.CLICK_HARDWARE_BACK, OnBackPressed);
            BroadcastManager.AddListener<bool>(BroadcastType.USER_LOGIN, LoginCallback);
            BroadcastManager.AddListener(BroadcastType.USER_INFO_UPDATE, OnUserInfoUpdate);
        }
    }

    void OnDestroy()
    {
        if (_isAddListener)
        {
            _btnLogin.RemoveClickCallback(OnBtnLoginClick);
            _btnLogout.RemoveClickCallback(OnBtnLogoutClick);
            _btnEdit.RemoveClickCallback(OnBtnEditClick);
            _btnBind.RemoveClickCallback(OnBtnBindClick);
            _btnUnBind.RemoveClickCallback(OnBtnUnBindClick);
            _btnCoupon.RemoveClickCallback(OnBtnCouponClick);
            _btnAD.RemoveClickCallback(OnBtnADClick);

            BroadcastManager.RemoveListener(BroadcastType.CLICK_HARDWARE_BACK, OnBackPressed);
            BroadcastManager.RemoveListener<bool>(BroadcastType.USER_LOGIN, LoginCallback);
            BroadcastManager.RemoveListener(BroadcastType.USER_INFO_UPDATE, OnUserInfoUpdate);

            _isAddListener = false;
        }
    }

    void OnEnable()
    {
        Refresh();
    }

    private void OnBackPressed()
    {
        // Only the visible page reacts to the back key. An open edit panel handles it first;
        // otherwise the main menu opens and the Setting UI is closed in that open callback.
        if (gameObject.activeSelf)
        {
            if (_editPannel.gameObject.activeSelf)
            {
                _editPannel.OnBackPressed();
            }
            else
            {
                UIManager.Instance.OpenUI(EUITYPE.MainMenu, (ui) =>
                {
                    UIManager.Instance.CloseUI(EUITYPE.Setting);
                });
            }
        }
    }

    private void LoginCallback(bool isSuccess)
    {
        if (isSuccess && gameObject.activeSelf)
        {
            Refresh();
        }
    }

    private void OnUserInfoUpdate()
    {
        if (gameObject.activeSelf)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        // The edit panel is hidden on every refresh, so a refresh during editing returns to the
        // account view.
        _editPannel.gameObject.SetActive(false);
        if (!ProxyPlayer.Instance.IsLogin)
        {
            _unloginPannel.SetActive(true);
            _loginPannel.SetActive(false);
        }
        else
        {
            _unloginPannel.SetActive(false);
            _loginPannel.SetActive(true);

            // The ad button stays hidden until OnImgADLoadDone receives a picture. Without
            // parent-center data no picture is requested.
            _btnAD.gameObject.SetActive(false);
            if (ProxyNetData.Instance.ParentCenterInited)
            {
                EUSERTYPE type = ProxyPlayer.Instance.CurrentUserType;
                _adInfo = ProxyNetData.Instance.ParentCenterInfo.GetAccountAD(type);
                if (_adInfo != null)
                {
                    _adInfo.GetPic(OnImgADLoadDone);
                }
            }

            UserAccountInfo info = ProxyPlayer.Instance.CurrentUserInfo;
            _txtNick.text = info.UserName;
            _txtAge.text = GetAgeByBirthday(info.Birthday);
            // UserSex 2 selects one label, and every other value selects the other.
            _txtSex.text = info.UserSex == 2 ? "小公主" : "小王子";
            _txtUid.text = $"ID:{info.Id}";

            SetLoginType();
            SetBindData();

            //头像
            _headDisplayer.Init(info.UserIconId, info.GameInfo.HeadDress, true, true);

            //有效期
            if (ProxyPlayer.Instance.IsForeverVIP)
            {
                _txtDueDate.text = "课程期限：永久有效";
            }
            else
            {
                _txtDueDate.text = "";

                string dueDate = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.DueDate;
                string exDueDate = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.ExperienceDueDate.ToString();
                bool isInEx = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.IsInExperienceDate;

                // -1 means no end. The experience end replaces the paid end only during the
                // experience period and only when it is later: dueDate 100 with exDueDate 200
                // gives 200, while dueDate 300 keeps 300. A non-numeric value makes int.Parse
                // throw, and if both stay -1 the text remains empty.
                int endTerm = -1;
                if (!string.IsNullOrEmpty(dueDate) && !dueDate.Equals("-1"))
                {
                    endTerm = int.Parse(dueDate);
                }
                if (isInEx && !string.IsNullOrEmpty(exDueDate) && !exDueDate.Equals("-1") && int.Parse(exDueDate) > endTerm)
                {
                    endTerm = int.Parse(exDueDate);
                }

                if (endTerm != -1)
                {
                    _txtDueDate.text = string.Format("课程期限：{0:yyyy.MM.dd}到期，请注意续期", TimeUtility.GetDateTime(endTerm.ToString()));
                }
            }

            _payInfoPannel.SetActive(true);
        }
        SetContentHeight();

        // A vertical normalized position of 1 is the top. The 0.001 tolerance skips the reset when
        // the view is already there.
        if (ProxyPlayer.Instance.IsLogin && Mathf.Abs(_scroller.verticalNormalizedPosition - 1) > 0.001)
        {
            _scroller.gameObject.SetActive(false);
            _scroller.verticalNormalizedPosition = 1;
            _scroller.gameObject.SetActive(true);
        }
    }

    private void SetLoginType()
    {
        _txtLoginType.text = "";
        
        // Icon order used below is 0 WeChat, 1 QQ, 2 phone, 3 Huawei, so _loginIcons needs at
        // least four entries.
        ELOGINTYPE type = (ELOGINTYPE)ProxyPlayer.Instance.LastLoginInfo.LoginType;
        switch (type)
        {
            case ELOGINTYPE.WeChat:
                _imgLoginType.sprite = _loginIcons[0];
                _txtLoginType.text = "已微信登录";
                break;
            case ELOGINTYPE.QQ:
                _imgLoginType.sprite = _loginIcons[1];
                _txtLoginType.text = "已QQ登录";
                break;
            case ELOGINTYPE.Huawei:
                _imgLoginType.sprite = _loginIcons[3];
                _txtLoginType.text = "已华为登录";
                break;
            // A phone login shows the channel stored in the user's LastLoginType when it is
            // weixin, qq or huawei. Any other or empty value shows the phone label.
            case ELOGINTYPE.Phone:
                string lastLoginType = ProxyPlayer.Instance.CurrentUserInfo.LastLoginType;
                if (!string.IsNullOrEmpty(lastLoginType))
                {
                    if (lastLoginType.Equals("weixin"))
                    {
                        _imgLoginType.sprite = _loginIcons[0];
                        _txtLoginType.text = "已微信登录";
                    }
                    else if (lastLoginType.Equals("qq"))
                    {
                        _imgLoginType.sprite = _loginIcons[1];
                        _txtLoginType.text = "已QQ登录";
                    }
                    else if (lastLoginType.Equals("huawei"))
                    {
                        _imgLoginType.sprite = _loginIcons[3];
                        _txtLoginType.text = "已华为登录";
                    }
                    else
                    {
                        _imgLoginType.sprite = _loginIcons[2];
                        _txtLoginType.text = "已手机登录";
                    }
                }
                else
                {
                    _imgLoginType.sprite = _loginIcons[2];
                    _txtLoginType.text = "已手机登录";
                }
                break;

            // Unknown types log an error, leave the text empty and keep the previous icon.
            default:
                Debug.LogError("未知登录方式：" + ProxyPlayer.Instance.LastLoginInfo.LoginType);
                break;
        }
    }

    private void SetBindData()
    {
        string lastLoginType = ProxyPlayer.Instance.CurrentUserInfo.LastLoginType;
        // Raw login type 1 together with a mobile last-login record hides both buttons. Otherwise
        // an empty BindMobile offers binding, and a stored number offers unbinding and is shown in
        // the label.
        if (ProxyPlayer.Instance.LastLoginInfo.LoginType == 1 && "mobile".Equals(lastLoginType))
        {
            _btnBind.gameObject.SetActive(false);
            _btnUnBind.gameObject.SetActive(false);
        }
        else
        {
            string phone = ProxyPlayer.Instance.CurrentUserInfo.BindMobile;
            if (string.IsNullOrEmpty(phone))
            {
                _btnBind.gameObject.SetActive(true);
                _btnUnBind.gameObject.SetActive(false);
            }
            else
            {
                _btnBind.gameObject.SetActive(false);
                _btnUnBind.gameObject.SetActive(true);
                _txtBindPhone.text = $"已绑定{phone}";
            }
        }
    }

    private void OnImgADLoadDone(Texture2D pic)
    {
        if (pic != null && _imgAD != null)
        {
            _imgAD.texture = pic;

            // The ad section adds 222 to the content height, so the height is recomputed once the
            // button is visible.
            _btnAD.gameObject.SetActive(true);

            SetContentHeight();
        }
    }

    /// <summary>
    /// Returns whole years and months since the birthday, or a placeholder for empty input; a
    /// string DateTime.Parse cannot read throws. The month difference drops by one when today's day
    /// is before the birth day, and a negative month borrows a year. Example: year difference 3,
    /// birth month 8 day 20, today month 5 day 10 gives -3, then -4, then 8 months with 2 years.
    /// Under one year only months are shown, and an exact year count omits them.
    /// </summary>
    private string GetAgeByBirthday(string _birth)
    {
        if (!string.IsNullOrEmpty(_birth))
        {
            string age = "";
            System.DateTime birth = System.DateTime.Parse(_birth);
            int _year = System.DateTime.Now.Year - birth.Year;
            int month = System.DateTime.Now.Month - birth.Month;
            if (System.DateTime.Now.Day < birth.Day)
            {
                month--;
            }
            if (month < 0)
            {
                if (_year > 0) _year--;
                month += 12;
            }
            if (_year <= 0)
                age = month + "个月";
            else if (month == 0)
                age = _year + "岁";
            else
                age = _year + "岁" + month + "个月";

            return age;
        }
        else
        {
            return "未填写";
        }
    }

    private void SetContentHeight()
    {
        // The outer height is top + base + optional coupon + optional ad + bottom, and the info
        // block is base plus optional coupon. With pay info and no ad that is 514 outer and 474
        // inner.
        float contentHeight = CONTENT_HEIGHT_TOP + CONTENT_HEIGHT_BASE;
        if (_payInfoPannel.activeSelf)
        {
            contentHeight += CONTENT_HEIGHT_COUPON;
            _infoContentRT.sizeDelta = new Vector2(_infoContentRT.sizeDelta.x, CONTENT_HEIGHT_BASE + CONTENT_HEIGHT_COUPON);
        }
        else
        {
            _infoContentRT.sizeDelta = new Vector2(_infoContentRT.sizeDelta.x, CONTENT_HEIGHT_BASE);
        }
        if (_btnAD.gameObject.activeSelf)
        {
            contentHeight += CONTENT_HEIGHT_AD;
        }
        contentHeight += CONTENT_HEIGHT_BOTTOM;

        _contentRT.sizeDelta = new Vector2(_contentRT.sizeDelta.x, contentHeight);
    }

    private void OnBtnLoginClick()
    {
        // Without network a toast is shown and nothing opens. The bind and unbind handlers use the
        // same guard.
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.Login_enter, "我的账号");

        //打开登录界面
        LoginManager.Instance.OpenLoginPage();
    }

    private void OnBtnLogoutClick()
    {
        UIIntent tipWindowIntent = new UIIntent(EUITYPE.TipWindow);
        tipWindowIntent.PutExtra("tipWindowType", TipWindowType.Normal);
        tipWindowIntent.PutExtra("title", "退出登录");
        tipWindowIntent.PutExtra("content", "账号退出后学习进度将无法同步\n确定退出吗？");

        Callback cancelCallback = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
        };
        // The tip window's OK slot is labelled and wired as cancel and its Cancel slot as confirm,
        // so the logout runs from btnCancelCallback. Closing the window also cancels.
        tipWindowIntent.PutExtra("btnOkName", "取消");
        tipWindowIntent.PutExtra("btnOkCallback", cancelCallback);
        tipWindowIntent.PutExtra("btnCloseCallback", cancelCallback);

        tipWindowIntent.PutExtra("btnCancelName", "确定");

        Callback okCallback = () =>
        {
            ProxyPlayer.Instance.OnLogout();

            Refresh();

            UIManager.Instance.CloseUI(EUITYPE.TipWindow);

            UmengHandle.Instance.Event(UmengEvent.Login_out, null);
        };
        tipWindowIntent.PutExtra("btnCancelCallback", okCallback);

        UIManager.Instance.OpenUI(tipWindowIntent);
    }

    private void OnBtnEditClick()
    {
        // The login panel is hidden while editing and restored by OnEditDone.
        _loginPannel.SetActive(false);
        _editPannel.Show(OnEditDone);
    }

    private void OnEditDone(bool needRefresh)
    {
        _loginPannel.SetActive(true);
        // Refresh runs only when the edit panel reports a change.
        if (needRefresh)
            Refresh();
    }

    private void OnBtnBindClick()
    {
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        UIIntent bindMobileIntent = new UIIntent(EUITYPE.BindMobile);
        // One BindMobile screen handles binding and unbinding, chosen by isBind. On success only
        // the binding buttons are refreshed, not the whole page.
        bindMobileIntent.PutExtra("isBind", true);
        Callback<bool> callback = (isSuccess) =>
        {
            if (isSuccess)
            {
                SetBindData();
            }
        };
        bindMobileIntent.PutExtra("callback", callback);
        UIManager.Instance.OpenUI(bindMobileIntent);
    }

    private void OnBtnUnBindClick()
    {
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        UIIntent bindMobileIntent = new UIIntent(EUITYPE.BindMobile);
        bindMobileIntent.PutExtra("isBind", false);
        Callback<bool> callback = (isSuccess) =>
        {
            if (isSuccess)
            {
                SetBindData();
            }
        };
        bindMobileIntent.PutExtra("callback", callback);
        UIManager.Instance.OpenUI(bindMobileIntent);
    }

    private void OnBtnCouponClick()
    {
        UIIntent intent = new UIIntent(EUITYPE.CouponListPage);
        intent.PutExtra("enterBy", ECouponListEntrance.ParentCenter);
        UIManager.Instance.OpenUI(intent);

        UmengHandle.Instance.Event(UmengEvent.coupon_enter, "家长中心");
    }

    private void OnBtnADClick()
    {
        // The ad info handles its own click action.
        if (_adInfo != null)
        {
            _adInfo.OnAdClick();
        }
    }
}
