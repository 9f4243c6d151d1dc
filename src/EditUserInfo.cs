/*
 * Lets the player edit their nickname and sex in a panel and save them to the server. Show opens
 * the panel, clears the nickname, presets the sex toggle from the stored user info and turns input
 * on through _handelAble. Save checks the nickname and the network, opens the loading UI, then
 * subscribes to the result event and sends the update from inside that UI's callback.
 * OnUpdateUserInfoDone unsubscribes and closes the loading UI, then either hides the panel and
 * reports true or turns input back on. Close, cancel and back all hide the panel and report false,
 * and only while input is on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class EditUserInfo : MonoBehaviour
{
    [SerializeField] private UIButton _btnSave;
    [SerializeField] private UIButton _btnCancel;
    [SerializeField] private UIButton _btnClose;
    [SerializeField] private InputField _inputNick;
    [SerializeField] private Toggle _toggleBoy;
    [SerializeField] private Toggle _toggleGirl;
    /// <summary>
    /// Each SexState holds the marker objects for one toggle; UpdateSexChooseState keeps both in
    /// step with the toggles.
    /// </summary>
    [SerializeField] private SexState _boySelect;
    [SerializeField] private SexState _grilSelect;

    /// <summary>
    /// Set by Show and invoked with false on cancel or true after a successful save; it may be
    /// null, hence the ?.Invoke.
    /// </summary>
    private Callback<bool> _editorDone;
    private void Awake()
    {
        _btnClose.SetClickCallback(OnBtnCancelClick);
        _btnCancel.SetClickCallback(OnBtnCancelClick);
        _btnSave.SetClickCallback(OnBtnSaveClick);

        _toggleBoy.onValueChanged.AddListener(OnSexToggleClick);
        _toggleGirl.onValueChanged.AddListener(OnSexToggleClick);
    }

    private void OnDestroy()
    {
        _btnClose.RemoveClickCallback(OnBtnCancelClick);
        _btnCancel.RemoveClickCallback(OnBtnCancelClick);
        _btnSave.RemoveClickCallback(OnBtnSaveClick);

        _toggleBoy.onValueChanged.RemoveListener(OnSexToggleClick);
        _toggleGirl.onValueChanged.RemoveListener(OnSexToggleClick);
    }
   
    public void Show(Callback<bool> editorDone)
    {
        gameObject.SetActive(true);
        _editorDone = editorDone;
        // The nickname starts empty each time, so Save is refused until the user types one.
        _inputNick.text = null;
        // A stored value of 2 selects the girl toggle and any other value selects boy; Save writes
        // back "2" or "1" to match.
        if (ProxyPlayer.Instance.CurrentUserInfo.UserSex == 2)
        {
            _toggleGirl.isOn = true;
        }
        else
        {
            _toggleBoy.isOn = true;
        }
        // Setting isOn to a value it already has raises no onValueChanged event, so the markers
        // are refreshed here directly.
        UpdateSexChooseState();
        _handelAble = true;
    }

    private void UpdateSexChooseState()
    {
        _boySelect.ChangeState(_toggleBoy.isOn);
        _grilSelect.ChangeState(_toggleGirl.isOn);
    }

    /// <summary>
    /// True only from Show until a cancel or a save that passes validation; a failed save result
    /// sets it again.
    /// </summary>
    private bool _handelAble;
    private void OnBtnCancelClick()
    {
        if (_handelAble)
        {
            gameObject.SetActive(false);
            _handelAble = false;
            _editorDone?.Invoke(false);
        }
    }

    public void OnBackPressed()
    {
        OnBtnCancelClick();
    }

    /// <summary>
    /// Both toggles share this handler, and events with false are ignored so only the newly
    /// selected toggle triggers a refresh.
    /// </summary>
    private void OnSexToggleClick(bool bo)
    {
        if (bo)
        {
            UpdateSexChooseState();
        }
    }

    private void OnBtnSaveClick()
    {
        if (!_handelAble)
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
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        // Cleared before the request so further Save or Cancel taps are ignored while it is
        // pending.
        _handelAble = false;
        //保存
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, ui =>
        {
            // Subscribed just before the request is sent, so the handler is in place when the
            // result is broadcast.
            BroadcastManager.AddListener<NetResultData>((ushort)EGameEvent.UpdateUserInfoResult, OnUpdateUserInfoDone);

            var pAuth = ProxyPlayer.Instance.CurrentUserInfo.PAuth;
            var nickName = _inputNick.text;
            var birthday = ProxyPlayer.Instance.CurrentUserInfo.Birthday;//保持生日 不变
            var gender = _toggleGirl.isOn ? "2" : "1";
            ProxyPlayer.Instance.UpdateUserInfo(nickName, birthday, gender);
        });
    }

    private void OnUpdateUserInfoDone(NetResultData result)
    {
        // Unsubscribing first means a later broadcast of this event does not reach this panel
        // again.
        BroadcastManager.RemoveListener<NetResultData>((ushort)EGameEvent.UpdateUserInfoResult, OnUpdateUserInfoDone);

        //防止异常，关闭加载菊花图，通知菊花图关闭防止关闭失败
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        // On success _handelAble stays false because the panel is hidden; the next Show sets it
        // again.
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            gameObject.SetActive(false);
            _editorDone?.Invoke(true);
            CommonUtil.ShowToast(result.Msg);
            return;
        }

        _handelAble = true;
        // The toast is shown only when DealLoginException returns false; when it returns true, no
        // toast is shown here.
        if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
        {
            CommonUtil.ShowToast(result.Msg);
        }
    }

    [System.Serializable]
    public class SexState
    {
        /// <summary>
        /// Objects in _showSelects are active while the toggle is on, and those in _hideSelects
        /// while it is off; a null array is skipped.
        /// </summary>
        [SerializeField] private GameObject[] _showSelects;
        [SerializeField] private GameObject[] _hideSelects;

        public void ChangeState(bool bo)
        {
            if (_showSelects != null)
            {
                for (int i = 0; i < _showSelects.Length; i++)
                {
                    _showSelects[i].SetActive(bo);
                }
            }
            if (_hideSelects != null)
            {
                for (int i = 0; i < _hideSelects.Length; i++)
                {
                    _hideSelects[i].SetActive(!bo);
                }
            }
        }
    }
}
