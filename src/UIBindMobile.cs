/*
 * Shows a dialog that binds a phone number to the current account, or unbinds it, depending on the
 * isBind extra in the opening intent. Button handlers send a verification-code request or a
 * bind/unbind request, take the shared _handelAble lock, set _startRequest and open a loading
 * view. Responses arrive through BroadcastManager listeners keyed by the three command ids, and
 * each is accepted only while a request of the matching _eventType is pending. Update polls every
 * frame: it enforces the request timeout, drives the 60-second resend countdown and enables
 * buttons from the current field contents. When the window stops, the callback from the intent
 * learns whether a bind or unbind succeeded.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIBindMobile : UIBase
{
    /// <summary>
    /// Broadcast ids under which the verification-code, bind and unbind responses are delivered;
    /// OnCreate subscribes to them and OnDestroy removes the same three handlers.
    /// </summary>
    private const ushort MobileCodeCmd = 3008;
    private const ushort MobileBindCmd = 1012;
    private const ushort MobileUnbindCmd = 1013;

    [SerializeField]
    private Button _closeBtn;

    [SerializeField]
    private Button _okBtn;
    [SerializeField]
    private Image _okBtnImg;
    [SerializeField]
    private Text _okBtnText;

    [SerializeField]
    private Button _getCodeBtn;
    [SerializeField]
    private Image _getCodeBtnImg;
    [SerializeField]
    private Text _getCodeText;

    [SerializeField]
    private Button _phoneClearBtn;

    [SerializeField]
    private Button _codeClearBtn;

    [SerializeField]
    private Text _title;

    [SerializeField]
    private Text _tip;

    [SerializeField]
    private InputField _phoneIpf;

    [SerializeField]
    private InputField _codeIpf;

    [SerializeField]
    private Color _normalCol;

    [SerializeField]
    private Color _normalGetCodeCol;

    [SerializeField]
    private Color _disableCol;

    /// <summary>
    /// Supplied by the opener as the "callback" extra; OnStop calls it with _isSuccess, so the
    /// caller learns the outcome whichever way the window closes.
    /// </summary>
    private Callback<bool> _onDone;

    /// <summary>
    /// Which request is pending: 1 for a verification code, 2 for bind or unbind; the response
    /// handlers compare it with their own kind, so a response of another kind is ignored.
    /// </summary>
    private int _eventType = 0;
    /// <summary>
    /// _isCounting and _curTime drive the resend countdown: _curTime holds
    /// Time.realtimeSinceStartup from when the code request succeeded, and _countTime is the wait
    /// in seconds.
    /// </summary>
    private bool _isCounting = false;

    private bool _isBind = true;

    private int _countTime = 60;

    private float _curTime = 0;

    /// <summary>
    /// _startRequest is true from sending a request until its response or timeout; _timer adds
    /// frame time while it is set, and clearing it makes any later response be ignored.
    /// </summary>
    private bool _startRequest = false;
    private float _timer = 0;

    /// <summary>
    /// Keeps the button and broadcast handlers from being subscribed twice if OnCreate runs again
    /// before OnDestroy.
    /// </summary>
    private bool _isAddListener = false;

    /// <summary>
    /// Reset on each creation and set only by a successful bind or unbind response.
    /// </summary>
    private bool _isSuccess = false;

    public override void OnCreate()
    {
        base.OnCreate();

        _isSuccess = false;

        if(!_isAddListener)
        {
            _isAddListener = true;
            _closeBtn.onClick.AddListener(OnCloseBtnClicked);
            _getCodeBtn.onClick.AddListener(OnGetCodeBtnClicked);

            _okBtn.onClick.AddListener(OnOkBtnClicked);
            _phoneClearBtn.onClick.AddListener(OnPhoneClearBtnClicked);
            _codeClearBtn.onClick.AddListener(OnCodeClearBtnClicked);

            BroadcastManager.AddListener<NetResultData>(MobileCodeCmd, OnGetMobileCodeCallback);
            BroadcastManager.AddListener<NetResultData>(MobileBindCmd, OnBindCallback);
            BroadcastManager.AddListener<NetResultData>(MobileUnbindCmd, OnUnBindCallback);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if(_isAddListener)
        {
            _closeBtn.onClick.RemoveListener(OnCloseBtnClicked);
            _getCodeBtn.onClick.RemoveListener(OnGetCodeBtnClicked);

            _okBtn.onClick.RemoveListener(OnOkBtnClicked);
            _phoneClearBtn.onClick.RemoveListener(OnPhoneClearBtnClicked);
            _codeClearBtn.onClick.RemoveListener(OnCodeClearBtnClicked);

            BroadcastManager.RemoveListener<NetResultData>(MobileCodeCmd, OnGetMobileCodeCallback);
            BroadcastManager.RemoveListener<NetResultData>(MobileBindCmd, OnBindCallback);
            BroadcastManager.RemoveListener<NetResultData>(MobileUnbindCmd, OnUnBindCallback);

            _isAddListener = false;
        }
    }

    /// <summary>
    /// Extras left out keep their current values (binding mode and no callback by default); Refresh
    /// then applies the texts for the chosen mode.
    /// </summary>
    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);

        if(intent.ExistExtra("isBind"))
            _isBind = (bool)intent.GetExtra("isBind");
        if(intent.ExistExtra("callback"))
            _onDone = (Callback<bool>)intent.GetExtra("callback");

        Refresh();
    }

    public override void OnStop()
    {
        base.OnStop();

        if(_onDone != null)
            _onDone(_isSuccess);
    }

    /// <summary>
    /// Left empty so the back key does not close the dialog.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    /// <summary>
    /// Both buttons start disabled; Update turns them on in later frames once the fields hold a
    /// valid number and a code.
    /// </summary>
    private void Refresh()
    {
        _getCodeBtn.interactable = false;
        _getCodeBtnImg.color = _disableCol;

        _okBtn.interactable = false;
        _okBtnImg.color = _disableCol;

        if(_isBind)
        {
            _title.text = "绑定手机号";
            _tip.text = "绑定后，可使用手机号登录学习";
            _okBtnText.text = "确定绑定";
        }
        else
        {
            _title.text = "解除绑定";
            _tip.text = "解绑后，可使用初始登录账号登录学习";
            _okBtnText.text = "解除绑定";
        }
    }

    private void Update()
    {
        if(_startRequest)
        {
            _timer += Time.deltaTime;
            
            // Time.deltaTime is scaled game time, so at a time scale of 1 a request with no answer
            // after a little over 5 seconds is given up.
            if(_timer > 5)
                OnRequesTimeOut();
        }

        //刷新获取验证码
        if((Time.realtimeSinceStartup - _curTime < _countTime) && _isCounting)
        {            
            // Example: a code sent at _curTime = 100.0 with the clock now at 130.4 gives (int)(100
            // + 60 - 130.4) = 29, shown as 29 seconds; once 60 seconds have passed the else branch
            // ends the countdown.
            _getCodeText.text = ((int)(_curTime + _countTime - Time.realtimeSinceStartup)) + "秒";
        }
        else
        {
            // Reached when the countdown is over or was never started; the get-code button stays
            // disabled until the phone field holds a number that isMobileNumber accepts.
            _isCounting = false;
            _curTime = 0;

            if(isMobileNumber(_phoneIpf.text))
            {
                _getCodeBtn.interactable = true;
                _getCodeBtnImg.color = _normalGetCodeCol;
                _getCodeText.text = "获取验证码";
            }
            else
            {
                _getCodeBtn.interactable = false;
                _getCodeBtnImg.color = _disableCol;

                _getCodeText.text = "获取验证码";
            }
        }

        // The confirm button needs a valid number and any non-empty code; the code's length or
        // format is not checked here.
        if(isMobileNumber(_phoneIpf.text) && !string.IsNullOrEmpty(_codeIpf.text))
        {
            _okBtn.interactable = true;
            _okBtnImg.color = _normalCol;
        }
        else
        {
            _okBtn.interactable = false;
            _okBtnImg.color = _disableCol;
        }

        if(!string.IsNullOrEmpty(_phoneIpf.text))
        {
            _phoneClearBtn.gameObject.SetActive(true);
        }
        else
        {
            _phoneClearBtn.gameObject.SetActive(false);
        }

        if(!string.IsNullOrEmpty(_codeIpf.text))
        {
            _codeClearBtn.gameObject.SetActive(true);
        }
        else
        {
            _codeClearBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Releases the lock and hides the loading view; a response that arrives afterwards is dropped
    /// because _startRequest is now false.
    /// </summary>
    private void OnRequesTimeOut()
    {
        _timer = 0;
        _startRequest = false;

        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        CmdNetStageWarring.ShowNoneNetWorkToast();

        _handelAble = true;
    }

    private void OnCloseBtnClicked()
    {
        // Closing is refused while a request or the unbind confirmation holds the lock.
        if(!_handelAble)
            return;

        UIManager.Instance.CloseUI(EUITYPE.BindMobile);
    }

    private void OnPhoneClearBtnClicked()
    {
        _phoneIpf.text = "";
    }

    private void OnCodeClearBtnClicked()
    {
        _codeIpf.text = "";
    }

    private void OnGetCodeBtnClicked()
    {
        if(!_handelAble)
            return;

        // Connectivity is checked before the lock is taken, so an offline tap leaves the dialog
        // usable.
        if(!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        _handelAble = false;

        _eventType = 1;

        // The request is sent and the timeout clock started inside the loading view's open
        // callback, so both happen only once that view is up.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui) 
        {
            
            string op = _isBind?"1":"2";
            ProxyNetData.Instance.RequestGetMobileCode(ProxyPlayer.Instance.CurrentUserInfo.PAuth, _phoneIpf.text, op);

            _timer = 0;
            _startRequest = true;
        });
    }

    private void OnGetMobileCodeCallback(NetResultData result)
    {
        // Handles only a response to a pending code request; a late answer after a timeout, or one
        // arriving while a bind is pending, falls through.
        if(_startRequest && _eventType == 1)
        {
            _startRequest = false;
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

            _handelAble = true;

            if(result.ErrorCode == EERRORCODE.RequestSuccess)      
            {
                // Starts the resend countdown that Update shows on the get-code button.
                _curTime = Time.realtimeSinceStartup;
                _isCounting = true;

                _getCodeBtn.interactable = false;
                _getCodeBtnImg.color = _disableCol;

                CommonUtil.ShowToast(result.Msg);
            }
            else
            {
                // When DealLoginException returns true the error was taken up there and the dialog
                // just closes; otherwise the server message is shown and the user can retry.
                if(!LoginManager.Instance.DealLoginException(result.ErrorCode))
                {
                    CommonUtil.ShowToast(result.Msg);
                }
                else
                {
                    UIManager.Instance.CloseUI(EUITYPE.BindMobile);
                }                
            }
        }
    }

    private void OnOkBtnClicked()
    {
        if(!_handelAble)
            return;

        if(!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        _handelAble = false;

        // Shared by bind and unbind, since both response handlers check for 2.
        _eventType = 2;

        if(_isBind)
        {
            RequestBind();
        }
        else
        {
            // Unbinding needs a confirmation window first; the lock stays on until the request's
            // answer or timeout, or until the confirmation is dismissed.
            OpenUnbindCheckWin();
        }
    }

    private void RequestBind()
    {
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui) 
        {
            _timer = 0;
            _startRequest = true;

            ProxyPlayer.Instance.BindMobile(_phoneIpf.text, _codeIpf.text);
        });
    }

    private void OnBindCallback(NetResultData result)
    {
        // Same gate as the code handler but for _eventType 2; success sets _isSuccess before
        // closing, so OnStop reports true.
        if(_startRequest && _eventType == 2)
        {
            _startRequest = false;
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

            _handelAble = true;

            if(result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                _isSuccess = true;
                CommonUtil.ShowToast(result.Msg);
                UIManager.Instance.CloseUI(EUITYPE.BindMobile);
            }
            else
            {
                if(!LoginManager.Instance.DealLoginException(result.ErrorCode))
                {
                    CommonUtil.ShowToast(result.Msg);
                }
                else
                {
                    UIManager.Instance.CloseUI(EUITYPE.BindMobile);
                }
            }
        }
    }

    /// <summary>
    /// The confirmation puts the cancel text on its OK button and the confirm text on its cancel
    /// button; cancel and the close button both dismiss it and release the lock.
    /// </summary>
    private void OpenUnbindCheckWin()
    {
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", "是否确认解除绑定？\n解绑后，可使用初始登录账号登录学习");

        Callback callback1 = delegate () {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            _handelAble = true;
        };
        intent.PutExtra("btnOkName", "取消");
        intent.PutExtra("btnOkCallback", callback1);
        intent.PutExtra("btnCloseCallback", callback1);

        intent.PutExtra("btnCancelName", "确定");
        // Connectivity is checked again on confirm; when offline a toast is shown and the
        // confirmation stays open.
        Callback callback2 = delegate () {

            if(!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                return;
            }

            RequesUnBind();
        };
        intent.PutExtra("btnCancelCallback", callback2);

        UIManager.Instance.OpenUI(intent);
    }

    /// <summary>
    /// The confirmation window is closed only after the loading view has opened; the phone and code
    /// fields are sent as entered.
    /// </summary>
    private void RequesUnBind()
    {
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui) {

            UIManager.Instance.CloseUI(EUITYPE.TipWindow);

            _timer = 0;
            _startRequest = true;

            ProxyPlayer.Instance.UnBindMobile(_phoneIpf.text, _codeIpf.text);
        });
    }

    /// <summary>
    /// Mirrors OnBindCallback for the unbind response.
    /// </summary>
    private void OnUnBindCallback(NetResultData result)
    {
        if(_startRequest && _eventType == 2)
        {
            _startRequest = false;
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

            _handelAble = true;

            if(result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                _isSuccess = true;
                CommonUtil.ShowToast(result.Msg);
                UIManager.Instance.CloseUI(EUITYPE.BindMobile);
            }
            else
            {
                if(!LoginManager.Instance.DealLoginException(result.ErrorCode))
                {
                    CommonUtil.ShowToast(result.Msg);
                }
                else
                {
                    UIManager.Instance.CloseUI(EUITYPE.BindMobile);
                }
            }
        }
    }


    /// <summary>
    /// Accepts a 1 followed by exactly ten digits, for example 10000000000; spaces, a leading + or
    /// a country code make it fail. A new Regex is built on each call, and Update calls this twice
    /// per frame.
    /// </summary>
    private bool isMobileNumber(string num)
    {
        Regex reg = new Regex(@"^1\d{10}$");
        return reg.IsMatch(num);
    }

}
