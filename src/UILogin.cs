/*
 * Drives a login screen with buttons for logging in, playing as a guest, and opening the user
 * agreement and privacy pages. Handlers and login results share the base-class flag _handelAble:
 * opening the login page or the guest prompt clears it to block further taps, and a failed login
 * sets it again unless the guest prompt has been shown. isLoginReported records whether
 * OnLoginFinish has fired, so OnStop does not fire it again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UILogin : UIBase
{
    [SerializeField]
    private Button loginBtn;
    [SerializeField]
    private Button touristsBtn;
    [SerializeField]
    private Button userAgreementBtn;
    [SerializeField]
    private Button PrivacyBtn;

    /// <summary>
    /// Called with the login outcome, from a successful login broadcast, from leaving the guest
    /// prompt, or when the screen stops if no outcome has been reported yet.
    /// </summary>
    public Callback<bool> OnLoginFinish;

    /// <summary>
    /// Set whenever OnLoginFinish is invoked, so the fallback in OnStop does not report a second
    /// time.
    /// </summary>
    private bool isLoginReported = false;

    /// <summary>
    /// Latest LoginDone result; it stays false if no login succeeded, so the guest path reports
    /// false.
    /// </summary>
    private bool isLoginSuccess =false;
    /// <summary>
    /// Once the guest prompt has been opened, a failed login no longer re-enables _handelAble.
    /// </summary>
    private bool isAlertShow = false;

    public override void OnCreate()
    {
        base.OnCreate();

        loginBtn.onClick.AddListener(OnLoginClick);
        touristsBtn.onClick.AddListener(OnTouristsClick);
        userAgreementBtn.onClick.AddListener(this.OnUserAgreementClick);
        PrivacyBtn.onClick.AddListener(this.OnPrivacyClick);
        // Login results arrive as broadcast LoginDone; the listener is removed in OnStop, so results
        // after the screen stops are ignored.
        BroadcastManager.AddListener<bool>((ushort)EBroadcastEvents.LoginDone, LoginCallback);
    }
    public override void OnVisible()
    {
        base.OnVisible();
        // The GameRest timer is paused while this screen is shown and resumed in OnStop.
        GameRest.Instance.RunTimer = false;
        UmengHandle.Instance.Event(UmengEvent.guest, null);
    }
    public override void OnResume()
    {
        base.OnResume();
    }
    public override void OnPause()
    {
        base.OnPause();
    }
    public override void OnStop()
    {
        base.OnStop();
        BroadcastManager.RemoveListener<bool>((ushort)EBroadcastEvents.LoginDone, LoginCallback);
        GameRest.Instance.RunTimer = true;

        // If neither a successful login nor the guest prompt has reported, OnLoginFinish gets the
        // current isLoginSuccess here.
        if (OnLoginFinish != null && !isLoginReported)
        {
            OnLoginFinish(isLoginSuccess);
        }
    }
    /// <summary>
    /// Shows a quit confirmation only while _handelAble is set, so back presses are ignored while
    /// the login page or guest prompt is pending. The tip's Ok slot and its close button only close
    /// the tip; its Cancel slot quits the application.
    /// </summary>
    public override void OnBackPressed()
    {
        if (_handelAble)
        {
            var intent = new UIIntent(EUITYPE.TipWindow);
            intent.PutExtra("tipWindowType", TipWindowType.Normal);
            intent.PutExtra("content", string.Format("确定退出{0}吗？", "猫小帅数学"));
            Callback btnExitGameCallback = delegate
            {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow, null);
            };
            intent.PutExtra("btnOkName", "取消");
            intent.PutExtra("btnOkCallback", btnExitGameCallback);
            intent.PutExtra("btnCloseCallback", btnExitGameCallback);
            intent.PutExtra("btnCancelName", "确定");
            Callback btnCancelCallback = delegate
            {
                CommonUtil.FinishApplication();
            };
            intent.PutExtra("btnCancelCallback", btnCancelCallback);
            UIManager.Instance.OpenUI(intent);
        }
    }
    private void LoginCallback(bool isSuccess)
    {
        isLoginSuccess = isSuccess;

        if (isLoginSuccess)
        {
            // Closes the tip window, which holds the guest prompt when it is open, before
            // reporting success.
            UIManager.Instance.CloseUI(EUITYPE.TipWindow, null);

            if (OnLoginFinish!=null)
            {
                isLoginReported = true;
                OnLoginFinish(isLoginSuccess);
            }
        }
        else
        {
            if (!isAlertShow)
            {
                _handelAble = true;
            }
        }
    }
    private void OnLoginClick()
    {
        if (_handelAble == false)
        {
            return;
        }

        // The analytics event is sent before the network check, so offline taps are counted;
        // _handelAble is cleared only after that check, so an offline tap leaves the buttons
        // usable.
        UmengHandle.Instance.Event(UmengEvent.guest_login, null);
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        } 

        _handelAble = false;
        LoginManager.Instance.OpenLoginPage();
    }

    private void OnTouristsClick()
    {
        if (_handelAble == false)
        {
            return;
        }

        // Input stays blocked while the prompt is open; leaving it through continue or close
        // reports isLoginSuccess, which is false unless a login has already succeeded.
        _handelAble = false;
        isAlertShow = true;

        var intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("title", "建议您使用登录");
        intent.PutExtra("content", "   1.保存学习进度\n   2.手机/平板多设备共享，方便使用");
        intent.PutExtra("contentAnchor", TextAnchor.MiddleLeft);

        Callback CloseCallback = delegate
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow, null);
            if (OnLoginFinish != null)
            {
                isLoginReported = true;
                OnLoginFinish(isLoginSuccess);
            }
        };
        intent.PutExtra("btnCancelName", "继续试玩");
        intent.PutExtra("btnCancelCallback", CloseCallback);
        intent.PutExtra("btnCloseCallback", CloseCallback);
        intent.PutExtra("btnOkName", "登录");
        // Login from the prompt opens the login page but leaves the prompt open; a successful
        // login then closes it in LoginCallback, and when offline the prompt stays up with a
        // toast.
        Callback OkCallback = delegate
        {
            if (!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                return;
            }
            LoginManager.Instance.OpenLoginPage();
          
        };
        intent.PutExtra("btnOkCallback", OkCallback);
        UIManager.Instance.OpenUI(intent);
        UmengHandle.Instance.Event(UmengEvent.guest_enter, null);
    }

    private void OnUserAgreementClick() {

        if (_handelAble == false)
        {
            return;
        }
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;

        }
        // Opens the agreement in a web view without clearing _handelAble, so taps are not blocked
        // afterwards.
        DeviceEventHandle.Instance.CallFunction("ShowWebView", new object[]{ ProxyNetData.Instance.GetAgreementUrl(), "", 3 });
    }

    private void OnPrivacyClick()
    {

        if (_handelAble == false)
        {
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;

        }

        DeviceEventHandle.Instance.CallFunction("ShowWebView", new object[] { ProxyNetData.Instance.GetPrivacyUrl(), "", 3 });
    }
}
