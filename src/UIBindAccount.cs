/*
 * Shows a prompt that offers to bind local purchase rights to a login account. OnCreate registers
 * the button clicks and the LoginResult broadcast once, and OnDestroy removes them. Close, cancel
 * and back run the done callback taken from the intent and then close the page. OK opens a
 * confirmation tip window whose OK button opens the login page and hides _win; the next login
 * broadcast then runs the done callback and closes the page. The static CheckShow reads the same
 * PlayerPrefs flag that the no-tip toggle writes.
 */
using UnityEngine;
using UnityFramework;

public class UIBindAccount : UIBase
{
    /// <summary>
    /// The value is stored as an int, where 1 means "don't show again"; the toggle, OnVisible and
    /// CheckShow all share this key.
    /// </summary>
    private const string SAVE_KEY_NOTIP = "BindAccountNoTip";

    [SerializeField]
    private UIButton _btnColse;
    [SerializeField]
    private UIButton _btnCancel;
    [SerializeField]
    private UIButton _btnOk;
    [SerializeField]
    private UIButton _btnNoTip;
    [SerializeField]
    private GameObject _win;
    [SerializeField]
    private GameObject _imgOn;

    private Callback _onDone;

    /// <summary>
    /// Keeps listeners from being registered twice, and lets OnDestroy remove them only if they
    /// were added.
    /// </summary>
    private bool _isAddListener;
    private bool _noTip = false;

    public override void OnCreate()
    {
        base.OnCreate();
        if (_isAddListener == false)
        {
            _isAddListener = true;
            _btnColse.SetClickCallback(OnBtnColseClick);
            _btnCancel.SetClickCallback(OnBtnCancelClick);
            _btnOk.SetClickCallback(OnBtnOkClick);
            _btnNoTip.SetClickCallback(OnBtnNoTipClick);
            BroadcastManager.AddListener<bool>((ushort)BroadcastEvent.LoginResult, OnLoginCallback);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (_isAddListener)
        {
            _btnColse.RemoveClickCallback(OnBtnColseClick);
            _btnCancel.RemoveClickCallback(OnBtnCancelClick);
            _btnOk.RemoveClickCallback(OnBtnOkClick);
            _btnNoTip.RemoveClickCallback(OnBtnNoTipClick);
            BroadcastManager.RemoveListener<bool>((ushort)BroadcastEvent.LoginResult, OnLoginCallback);
            _isAddListener = false;
        }
    }

    public override void OnVisible()
    {
        base.OnVisible();
        // The indicator starts off, so it stays off when no choice has been saved yet.
        _imgOn.SetActive(false);

        if (PlayerPrefs.HasKey(SAVE_KEY_NOTIP))
        {
            _noTip = PlayerPrefs.GetInt(SAVE_KEY_NOTIP) == 1;
            _imgOn.SetActive(_noTip);
        }
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);
        if (intent.ExistExtra("OnDoneCallback"))
        {
            // This is an explicit cast, so an extra of any other type throws InvalidCastException.
            _onDone = (Callback)intent.GetExtra("OnDoneCallback");
        }
    }

    public override void OnStop()
    {
        base.OnStop();
    }

    public override void OnBackPressed()
    {
        OnBtnCancelClick();
    }

    private void OnBtnColseClick()
    {
        if (!_handelAble)
        {
            return;
        }

        // Clearing the flag first makes a second click before the page closes return early, so
        // _onDone runs only once.
        _handelAble = false;
        _onDone?.Invoke();
        UIManager.Instance.CloseUI(EUITYPE.BindAccount, null);
    }

    private void OnBtnCancelClick()
    {
        if (!_handelAble)
        {
            return;
        }

        _handelAble = false;
        _onDone?.Invoke();
        UIManager.Instance.CloseUI(EUITYPE.BindAccount, null);
    }
    
    private void OnBtnOkClick()
    {
        if (!_handelAble)
        {
            return;
        }

        //打开二次确认弹窗
        UIIntent tipPage = new UIIntent(EUITYPE.TipWindow);
        tipPage.PutExtra("tipWindowType", TipWindowType.Normal);
        tipPage.PutExtra("content", "本地购买权限将绑定至登录账号");
        // If there is no network, this shows a toast and leaves the tip window open. Otherwise the
        // page hides its window but stays open until a login result arrives.
        Callback okCallback = () =>
        {
            if (!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                return;
            }

            LoginManager.Instance.OpenLoginPage();
            _win.SetActive(false);
            UIManager.Instance.CloseUI(EUITYPE.TipWindow, null);
        };
        tipPage.PutExtra("btnOkName", "确定");
        tipPage.PutExtra("btnOkCallback", okCallback);
        UIManager.Instance.OpenUI(tipPage);
    }

    private void OnLoginCallback(bool isSuccess)
    {
        // Runs whatever isSuccess is, so a failed login also finishes and closes this page.
        _onDone?.Invoke();
        UIManager.Instance.CloseUI(EUITYPE.BindAccount, null);
    }

    private void OnBtnNoTipClick()
    {
        _noTip = !_noTip;
        // Saved right away, so CheckShow sees the new choice without reopening the page.
        PlayerPrefs.SetInt(SAVE_KEY_NOTIP, _noTip ? 1 : 0);
        _imgOn.SetActive(_noTip);
    }

    public static bool CheckShow()
    {
        bool show = false;
        var player = ProxyPlayer.Instance;
        // Examples: logged out with authority and no key gives true; the key set to 1 gives false;
        // the key set to 0 gives true; a logged-in player gives false.
        if (player.IsLogin == false && player.HasLessonAuthory)
        {
            if (PlayerPrefs.HasKey(SAVE_KEY_NOTIP))
            {
                show = PlayerPrefs.GetInt(SAVE_KEY_NOTIP) != 1;
            }
            else
            {
                show = true;
            }
        }
        return show;
    }
}
