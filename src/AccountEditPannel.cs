/*
 * Edits the current user's nickname, sex and birthday, and opens the head-dress screen. Show
 * stores a completion callback, activates the panel and reloads fields from the current user info.
 * Both the head-dress fetch and the save wait on broadcast events behind a loading UI. While a
 * request is pending, the _handleable flag blocks every button, and each result path sets it back
 * to true. A successful save hides the panel and reports true; Cancel hides it and reports false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class AccountEditPannel : MonoBehaviour
{
    /// <summary>
    /// Broadcast ids for the head-dress fetch result and the user-info update result.
    /// </summary>
    private const ushort HeadDressInfoDoneEvent = 3021;
    private const ushort UpdateUserInfoDoneEvent = 1011;

    [SerializeField] private InputField _inputNick;
    [SerializeField] private SettingToggle _toggleBoy;
    [SerializeField] private SettingToggle _toggleGirl;
    [SerializeField] private Text _txtBirthday;
    [SerializeField] private UIButton _btnSetBirthday;
    [SerializeField] private HeadDisplayer _headDisplayer;
    [SerializeField] private UIButton _btnHeadDress;
    [SerializeField] private UIButton _btnCancel;
    [SerializeField] private UIButton _btnSave;
    [SerializeField] private DatePanel _datePannel;


    private bool _isAddListener = false;
    /// <summary>
    /// False until Show finishes and while a head-dress or save request is pending. Buttons check
    /// it to ignore repeated taps.
    /// </summary>
    private bool _handleable = false;
    private Callback<bool> _onEditDone;

    #region 生命周期

    private void Awake ()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnCancel.SetClickCallback(OnBtnCancelClick);
            _btnHeadDress.SetClickCallback (OnBtnHeadDressClick);
            _btnSetBirthday.SetClickCallback (OnBtnSetBirthdayClick);
            _btnSave.SetClickCallback (OnBtnSaveClick);
            _toggleBoy.Toggle.onValueChanged.AddListener(OnToggleBoyValueChanged);
            _toggleGirl.Toggle.onValueChanged.AddListener(OnToggleGirlValueChanged);
        }
    }

    private void OnDestroy ()
    {
        if (_isAddListener)
        {
            _btnCancel.RemoveClickCallback(OnBtnCancelClick);
            _btnHeadDress.RemoveClickCallback (OnBtnHeadDressClick);
            _btnSetBirthday.RemoveClickCallback (OnBtnSetBirthdayClick);
            _btnSave.RemoveClickCallback (OnBtnSaveClick);
            _toggleBoy.Toggle.onValueChanged.RemoveListener(OnToggleBoyValueChanged);
            _toggleGirl.Toggle.onValueChanged.RemoveListener(OnToggleGirlValueChanged);
            _isAddListener = false;
        }
    }

    #endregion

    public void Show(Callback<bool> onEditDone)
    {
        // Only the first callback ever passed is kept; later Show calls reuse it and ignore their
        // argument.
        if(_onEditDone == null)
        {
            _onEditDone = onEditDone;
        }
        this.gameObject.SetActive(true);
        Refresh();
        _handleable = true;
    }

    private void Refresh()
    {
        // The nickname box starts empty on every show, so a save always needs a newly typed,
        // non-empty name.
        _inputNick.text = "";
        UserAccountInfo userInfo = ProxyPlayer.Instance.CurrentUserInfo;
        _txtBirthday.text = string.IsNullOrEmpty(userInfo.Birthday) ? "请选择生日" : userInfo.Birthday;
        // A UserSex of 2 selects the girl toggle, and any other value selects boy. The Normal and
        // Selected objects are switched by hand along with isOn.
        if(userInfo.UserSex == 2)
        {
            _toggleGirl.Toggle.isOn = true;
            _toggleGirl.Normal.SetActive(false);
            _toggleGirl.Selected.SetActive(true);
            _toggleBoy.Normal.SetActive(true);
            _toggleBoy.Selected.SetActive(false);
        }else
        {
            _toggleBoy.Toggle.isOn = true;
            _toggleBoy.Normal.SetActive(false);
            _toggleBoy.Selected.SetActive(true);
            _toggleGirl.Normal.SetActive(true);
            _toggleGirl.Selected.SetActive(false);
        }
        _headDisplayer.Init(userInfo.UserIconId, userInfo.GameInfo.HeadDress, true, true);
        
    }

    public void OnBackPressed()
    {
        // Back closes an open date picker first; only a second back cancels the edit.
        if(_datePannel.gameObject.activeSelf)
        {
            _datePannel.gameObject.SetActive(false);
            return;
        }
        OnBtnCancelClick();
    }

    private void OnBtnHeadDressClick ()
    {
        if (!_handleable)
        {
            return;
        }
        // The analytics event is sent before the network check, so it is counted even when
        // offline.
        UmengHandle.Instance.Event(UmengEvent.head_enter,"家长中心");
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast ();
            return;
        }
        _handleable = false;
        GoToMyHeadDress();
    }

    private void GoToMyHeadDress ()
    {
        // The listener is registered before the request is sent. The local handler removes itself
        // on the first result, success or failure.
        BroadcastManager.AddListener<NetResultData>(HeadDressInfoDoneEvent, OnGetHeadDressInfoDone);
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
        {
            ProxyTask.Instance.OnGetHeadDressFormServer();
        });
        
        void OnGetHeadDressInfoDone(NetResultData result)
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            BroadcastManager.RemoveListener<NetResultData>(HeadDressInfoDoneEvent, OnGetHeadDressInfoDone);
            if (result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                UIIntent intent = new UIIntent(EUITYPE.HeadDress);
                intent.PutExtra("EnterType", EUITYPE.Setting);
                // Input is re-enabled only after the head-dress UI has finished loading.
                intent.LoadDoneCallback = (uiObj) =>
                {
                    _handleable = true;
                };
                UIManager.Instance.OpenUI(intent);
            }
            else
            {
                // Login-related error codes go to the login handler; any other failure shows the
                // server message.
                if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
                {
                    CommonUtil.ShowToast(result.Msg);
                }
                _handleable = true;
            }
        }
    }

    private void OnToggleBoyValueChanged(bool isOn)
    {
        // Mirrors the new value into isOn and swaps the normal and selected visuals.
        _toggleBoy.Toggle.isOn = isOn;
        _toggleBoy.Normal.SetActive(!isOn);
        _toggleBoy.Selected.SetActive(isOn);
    }

    private void OnToggleGirlValueChanged(bool isOn)
    {
        _toggleGirl.Toggle.isOn = isOn;
        _toggleGirl.Normal.SetActive(!isOn);
        _toggleGirl.Selected.SetActive(isOn);
    }

    private void OnBtnSetBirthdayClick ()
    {
        if(_handleable)
        {
            // The placeholder text means no birthday, so the date panel receives an empty string.
            string birth = _txtBirthday.text.Equals("请选择生日") ? "" : _txtBirthday.text;
            _datePannel.Open(OnSelectBirth, birth);
        }
    }

    private void OnSelectBirth(string year, string month, string day)
    {
        // Joins the parts as given; for example "2015", "03", "07" gives "2015-03-07".
        _txtBirthday.text = year + "-" + month + "-" + day;
    }

    private void OnBtnCancelClick()
    {
        if(_handleable)
        {
            // Cancel hides the panel and reports false to the stored callback.
            this.gameObject.SetActive(false);
            if(_onEditDone != null)
            {
                _onEditDone(false);
            }
        }
    }

    private void OnBtnSaveClick()
    {
        if(!_handleable)
        {
            return;
        }
        if (string.IsNullOrEmpty(_inputNick.text))
        {
            CommonUtil.ShowToast("昵称不能为空");
            return;
        }
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast ();
            return;
        }
        _handleable = false;
        // The listener is added and the update sent only once the loading UI has opened. The
        // placeholder birthday is sent as "", and sex is sent as "2" for girl or "1" otherwise.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
        {
            BroadcastManager.AddListener<NetResultData>(UpdateUserInfoDoneEvent, OnUpdateUserInfoDone);
            string nickname = _inputNick.text;
            string birthday = _txtBirthday.text.Equals("请选择生日") ? "" : _txtBirthday.text;
            string sex = _toggleGirl.Toggle.isOn ? "2" : "1";
            ProxyPlayer.Instance.UpdateUserInfo(nickname, birthday, sex);
        });
    }

    private void OnUpdateUserInfoDone(NetResultData result)
    {
        // Removes the listener and restores input on any result. Success hides the panel, reports
        // true, and shows the server message.
        BroadcastManager.RemoveListener<NetResultData>(UpdateUserInfoDoneEvent, OnUpdateUserInfoDone);
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        _handleable = true;
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            this.gameObject.SetActive(false);
            if(_onEditDone != null)
            {
                _onEditDone(true);
            }
            CommonUtil.ShowToast(result.Msg);
        }
        else
        {
            if(!LoginManager.Instance.DealLoginException(result.ErrorCode))
            {
                CommonUtil.ShowToast(result.Msg);
            }
        }
    }
}
