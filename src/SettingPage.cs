/*
 * Drives one page of the settings screen: whenever the page is enabled it copies the player's
 * stored options from ProxyPlayer into the toggles and switch graphics, and each user change is
 * written straight back to ProxyPlayer. Awake subscribes every control and the settings back-press
 * broadcast once, and OnDestroy removes the same set. Turning music off or mobile-data downloads
 * on first asks for confirmation in a tip window. The push switch is uploaded behind a loading
 * screen that ends on a done broadcast or after a five-second timeout. The help buttons share one
 * floating tip that ShowTip places beside the pressed button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;
using UnityEngine.UI;

public class SettingPage : MonoBehaviour
{
    /// <summary>
    /// Rest-time choices. Element i is paired with REST_TIME_LIST[i] in both directions, so this
    /// array must be no longer than that list.
    /// </summary>
    [SerializeField]
    private SettingToggle[] _restTimeToggles;
    /// <summary>
    /// Play-count choices, paired by index with PLAY_TIMES_LIST in the same way as the rest-time
    /// toggles.
    /// </summary>
    [SerializeField]
    private SettingToggle[] _playTimesToggles;
    [SerializeField]
    private GameObject _audioSwitchNormal;
    [SerializeField]
    private GameObject _audioSwitchSelected;
    [SerializeField]
    private UIButton _btnAudioSwitch;
    [SerializeField]
    private GameObject _operationNetSwitchNormal;
    [SerializeField]
    private GameObject _operationNetSwitchSelected;
    [SerializeField]
    private UIButton _btnOperationNetSwitch;
    [SerializeField]
    private UIButton _btnRestoreRes;
    [SerializeField]
    private GameObject _pushSwitchNormal;
    [SerializeField]
    private GameObject _pushSwitchSelected;
    [SerializeField]
    private UIButton _btnPushSwitch;
    [SerializeField]
    private Text _txtHelpTip;
    [SerializeField]
    private GameObject _helpTipTagUp;
    [SerializeField]
    private GameObject _helpTipTagDown;
    /// <summary>
    /// The shared help tip. ShowTip moves it next to a help button, and _btnHelpTip acts as the
    /// overlay: activating it shows the tip and clicking it hides the tip again.
    /// </summary>
    [SerializeField]
    private RectTransform _helpTipContent;
    [SerializeField]
    private Button _btnHelpTip;
    [SerializeField]
    private UIButton _btnHelpOfRestTime;
    [SerializeField]
    private UIButton _btnHelpOfPlayTimes;
    [SerializeField]
    private UIButton _btnHelpOfAudioSwitch;
    [SerializeField]
    private UIButton _btnHelpOfOperationNetSwitch;
    [SerializeField]
    private UIButton _btnHelpOfRestoreRes;

    /// <summary>
    /// Ensures the subscriptions happen once, so OnDestroy only removes listeners that were
    /// actually added.
    /// </summary>
    private bool _isAddListener;

    /// <summary>
    /// The pending timeout for a push-value upload. The done handler needs it to cancel the
    /// timeout, and it is null when no upload is waiting.
    /// </summary>
    private Coroutine _uploadPushValTimeoutCheckCor;

    /// <summary>
    /// Values stored in ProxyPlayer.RestTime, selected by toggle index. Refresh maps a stored value
    /// back to its toggle with IndexOf, so a value missing from this list selects no toggle.
    /// </summary>
    private List<int> REST_TIME_LIST = new List<int>() { 10, 20, 30, -1, };
    private List<int> PLAY_TIMES_LIST = new List<int>() { 3, 5, 7, -1, };

    private void Awake()
    {
        // The guard keeps toggles and buttons from getting duplicate callbacks if Awake ever runs
        // again before OnDestroy.
        if (!_isAddListener)
        {
            _isAddListener = true;
            for (int i = 0; i < _restTimeToggles.Length; ++i)
            {
                _restTimeToggles[i].Toggle.onValueChanged.AddListener(OnRestTimeToggleChange);
            }
            for (int i = 0; i < _playTimesToggles.Length; ++i)
            {
                _playTimesToggles[i].Toggle.onValueChanged.AddListener(OnPlayTimesToggleChange);
            }
            _btnAudioSwitch.SetClickCallback(OnAudioToggleChange);
            _btnOperationNetSwitch.SetClickCallback(OnOperationNetToggleChange);
            _btnRestoreRes.SetClickCallback(OnBtnRestoreResClick);
            _btnPushSwitch.SetClickCallback(OnPushToggleChange);
            _btnHelpTip.onClick.AddListener(OnBtnHelpTipClick);
            _btnHelpOfRestTime.SetClickCallback(OnBtnHelpOfRestTimeClick);
            _btnHelpOfPlayTimes.SetClickCallback(OnBtnHelpOfPlayTimesClick);
            _btnHelpOfAudioSwitch.SetClickCallback(OnBtnHelpOfAudioSwitchClick);
            _btnHelpOfOperationNetSwitch.SetClickCallback(OnBtnHelpOfOperationNetSwitchClick);
            _btnHelpOfRestoreRes.SetClickCallback(OnBtnHelpOfRestoreResClick);
            // Back presses arrive as a broadcast from UISetting, not as a direct call.
            BroadcastManager.AddListener((ushort)EBROADCASTTYPE.SETTING_ON_BACK_PRESSED, OnBackPressed);
        }
    }

    private void OnDestroy()
    {
        if (_isAddListener)
        {
            for (int i = 0; i < _restTimeToggles.Length; ++i)
            {
                _restTimeToggles[i].Toggle.onValueChanged.RemoveListener(OnRestTimeToggleChange);
            }
            for (int i = 0; i < _playTimesToggles.Length; ++i)
            {
                _playTimesToggles[i].Toggle.onValueChanged.RemoveListener(OnPlayTimesToggleChange);
            }
            _btnAudioSwitch.RemoveClickCallback(OnAudioToggleChange);
            _btnOperationNetSwitch.RemoveClickCallback(OnOperationNetToggleChange);
            _btnRestoreRes.RemoveClickCallback(OnBtnRestoreResClick);
            _btnPushSwitch.RemoveClickCallback(OnPushToggleChange);
            _btnHelpTip.onClick.RemoveListener(OnBtnHelpTipClick);
            _btnHelpOfRestTime.RemoveClickCallback(OnBtnHelpOfRestTimeClick);
            _btnHelpOfPlayTimes.RemoveClickCallback(OnBtnHelpOfPlayTimesClick);
            _btnHelpOfAudioSwitch.RemoveClickCallback(OnBtnHelpOfAudioSwitchClick);
            _btnHelpOfOperationNetSwitch.RemoveClickCallback(OnBtnHelpOfOperationNetSwitchClick);
            _btnHelpOfRestoreRes.RemoveClickCallback(OnBtnHelpOfRestoreResClick);
            BroadcastManager.RemoveListener((ushort)EBROADCASTTYPE.SETTING_ON_BACK_PRESSED, OnBackPressed);
            _isAddListener = false;
        }
    }

    private void OnEnable()
    {
        // Runs on every show, so values changed while the page was hidden are redrawn.
        Refresh();
    }

    private void OnBackPressed()
    {
        // Inactive pages ignore the broadcast. MainMenu is opened first, and Setting is closed
        // only in its open callback.
        if (gameObject.activeSelf)
        {
            UIManager.Instance.OpenUI(EUITYPE.MainMenu, (ui) =>
            {
                UIManager.Instance.CloseUI(EUITYPE.Setting, null);
            });
        }
    }

    private void Refresh()
    {
        // Example: RestTime 20 gives idx 1, so toggle 1 is switched on. A value that is not in the
        // list leaves the toggles as they are.
        int idx = REST_TIME_LIST.IndexOf(ProxyPlayer.Instance.RestTime);
        if (0 <= idx)
        {
            // Setting isOn raises onValueChanged only when the value actually changes, and it is
            // OnRestTimeToggleChange that swaps the Normal/Selected graphics. Re-selecting a
            // toggle that is already on changes nothing.
            _restTimeToggles[idx].Toggle.isOn = true;
        }
        idx = PLAY_TIMES_LIST.IndexOf(ProxyPlayer.Instance.RestPlayTimes);
        if (0 <= idx)
        {
            _playTimesToggles[idx].Toggle.isOn = true;
        }
        if (ProxyPlayer.Instance.MusicSwitch)
        {
            _audioSwitchNormal.SetActive(false);
            _audioSwitchSelected.SetActive(true);
        }
        else
        {
            _audioSwitchNormal.SetActive(true);
            _audioSwitchSelected.SetActive(false);
        }
        if (ProxyPlayer.Instance.OperationNetSwitch)
        {
            _operationNetSwitchNormal.SetActive(false);
            _operationNetSwitchSelected.SetActive(true);
        }
        else
        {
            _operationNetSwitchNormal.SetActive(true);
            _operationNetSwitchSelected.SetActive(false);
        }
        // The push value lives on the current user's game info rather than on ProxyPlayer itself,
        // so it is read from there.
        if (ProxyPlayer.Instance.CurrentUserInfo.GameInfo.PrivacyPush)
        {
            _pushSwitchNormal.SetActive(false);
            _pushSwitchSelected.SetActive(true);
        }
        else
        {
            _pushSwitchNormal.SetActive(true);
            _pushSwitchSelected.SetActive(false);
        }
    }

    /// <summary>
    /// Shared by every rest-time toggle. The bool does not say which toggle fired, so the method
    /// rescans all of them.
    /// </summary>
    private void OnRestTimeToggleChange(bool isOn)
    {
        // The toggle being switched off also fires this event. Only the switch-on event does the
        // work, so each change is handled once.
        if (!isOn)
        {
            return;
        }
        for (int i = 0; i < _restTimeToggles.Length; ++i)
        {
            if (_restTimeToggles[i].Toggle.isOn)
            {
                // The stored value comes from the position of the on toggle. For example, toggle 2
                // on stores 30.
                ProxyPlayer.Instance.RestTime = REST_TIME_LIST[i];
                _restTimeToggles[i].Normal.SetActive(false);
                _restTimeToggles[i].Selected.SetActive(true);
            }
            else
            {
                _restTimeToggles[i].Normal.SetActive(true);
                _restTimeToggles[i].Selected.SetActive(false);
            }
        }
    }

    private void OnPlayTimesToggleChange(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        for (int i = 0; i < _playTimesToggles.Length; ++i)
        {
            if (_playTimesToggles[i].Toggle.isOn)
            {
                ProxyPlayer.Instance.RestPlayTimes = PLAY_TIMES_LIST[i];
                _playTimesToggles[i].Normal.SetActive(false);
                _playTimesToggles[i].Selected.SetActive(true);
            }
            else
            {
                _playTimesToggles[i].Normal.SetActive(true);
                _playTimesToggles[i].Selected.SetActive(false);
            }
        }
    }

    /// <summary>
    /// isOn is the requested new state, the opposite of the stored one. The local function
    /// OpenAudioSwitch captures it, so the dialog callback later applies this same value.
    /// </summary>
    private void OnAudioToggleChange()
    {
        bool isOn = !ProxyPlayer.Instance.MusicSwitch;
        // Only switching music off needs confirmation; switching it on is applied immediately.
        if (!isOn)
        {
            UIIntent intent = new UIIntent(EUITYPE.TipWindow);
            intent.PutExtra("tipWindowType", TipWindowType.Normal);
            intent.PutExtra("content", "关闭音效将影响您的学习体验，\n是否依然选择关闭？");
            // Both the OK button and the close button run this callback, which just dismisses the
            // window and leaves the setting unchanged.
            Callback btnOkCallback = () =>
            {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            };
            intent.PutExtra("btnOkName", "取消");
            intent.PutExtra("btnOkCallback", btnOkCallback);
            intent.PutExtra("btnCloseCallback", btnOkCallback);
            intent.PutExtra("btnCancelName", "确定");
            // Only this callback applies the change, and it closes the dialog afterwards.
            Callback btnCancelCallback = () => {
                OpenAudioSwitch();
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            };
            intent.PutExtra("btnCancelCallback", btnCancelCallback);
            UIManager.Instance.OpenUI(intent);
        }
        else
        {
            OpenAudioSwitch();
        }

        // Stores the value and redraws the switch. Called either directly or from the confirm
        // callback.
        void OpenAudioSwitch()
        {
            ProxyPlayer.Instance.MusicSwitch = isOn;
            _audioSwitchNormal.SetActive(!isOn);
            _audioSwitchSelected.SetActive(isOn);
        }
    }

    /// <summary>
    /// Works like the audio switch but in the opposite direction: here confirmation is needed for
    /// switching on, and switching off is immediate.
    /// </summary>
    private void OnOperationNetToggleChange()
    {
        bool isOn = !ProxyPlayer.Instance.OperationNetSwitch;
        if(isOn)
        {
            UIIntent intent = new UIIntent(EUITYPE.TipWindow);
            intent.PutExtra("tipWindowType", TipWindowType.Normal);
            intent.PutExtra("content", "开启流量下载，后续使用流量进行资源下载时将不再进行提醒，是否依然选择开启？");
            Callback btnOkCallback = () =>
            {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            };
            intent.PutExtra("btnOkName", "取消");
            intent.PutExtra("btnOkCallback", btnOkCallback);
            intent.PutExtra("btnCloseCallback", btnOkCallback);
            intent.PutExtra("btnCancelName", "确定");
            Callback btnCancelCallback = () => {
                OpenNet();
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            };
            intent.PutExtra("btnCancelCallback", btnCancelCallback);
            UIManager.Instance.OpenUI(intent);
            
        }
        else
        {
            OpenNet();
        }

        void OpenNet()
        {
            ProxyPlayer.Instance.OperationNetSwitch = isOn;
            _operationNetSwitchNormal.SetActive(!isOn);
            _operationNetSwitchSelected.SetActive(isOn);
        }
    }

    private void OnBtnRestoreResClick()
    {
        // Both restoring resources and uploading the push value need the network, so without it
        // the user only sees a toast.
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        UIManager.Instance.OpenUI(EUITYPE.RestoreRes);
    }

    private void OnPushToggleChange()
    {
        if(!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        bool isOn = !ProxyPlayer.Instance.CurrentUserInfo.GameInfo.PrivacyPush;
        // The stored value is flipped before the upload starts. The timeout path and the done path
        // then both redraw from this stored value.
        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.PrivacyPush = isOn;
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
        {
            // Everything is started once the loading UI is open. The timeout and the listener are
            // in place before the upload call, so a done broadcast raised during that call is
            // still caught.
            _uploadPushValTimeoutCheckCor = StartCoroutine(IUploadPushValTimeoutCheck());
            BroadcastManager.AddListener((ushort)EBROADCASTTYPE.UPLOAD_PRIVACY_PUSH_VALUE_DONE, OnUploadPrivacyPushValueDone);
            ProxyPlayer.Instance.UploadPrivacyPushValue(isOn);
        });
    }

    /// <summary>
    /// Fallback that closes the loading screen after five seconds when no done broadcast has
    /// arrived.
    /// </summary>
    private IEnumerator IUploadPushValTimeoutCheck()
    {
        yield return new WaitForSeconds(5f);
        Debug.Log("UploadPrivacyPushValue timeout!!!");
        // Unsubscribing here means a late done broadcast no longer runs
        // OnUploadPrivacyPushValueDone for this upload.
        BroadcastManager.RemoveListener((ushort)EBROADCASTTYPE.UPLOAD_PRIVACY_PUSH_VALUE_DONE, OnUploadPrivacyPushValueDone);
        bool isOn = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.PrivacyPush;
        _pushSwitchNormal.SetActive(!isOn);
        _pushSwitchSelected.SetActive(isOn);
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        // Cleared so the done handler does not try to stop a coroutine that has already finished.
        _uploadPushValTimeoutCheckCor = null;
    }

    private void OnUploadPrivacyPushValueDone()
    {
        // Removed at once, so a single upload is handled a single time.
        BroadcastManager.RemoveListener((ushort)EBROADCASTTYPE.UPLOAD_PRIVACY_PUSH_VALUE_DONE, OnUploadPrivacyPushValueDone);
        // Stopping the timeout makes this path the only one that closes the loading screen.
        if(null != _uploadPushValTimeoutCheckCor)
        {
            StopCoroutine(_uploadPushValTimeoutCheckCor);
            _uploadPushValTimeoutCheckCor = null;
        }
        bool isOn = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.PrivacyPush;
        _pushSwitchNormal.SetActive(!isOn);
        _pushSwitchSelected.SetActive(isOn);
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
    }

    /// <summary>
    /// Each help button passes its own text and its own transform, so the tip appears next to the
    /// button that was pressed.
    /// </summary>
    private void OnBtnHelpOfRestTimeClick()
    {
        ShowTip("达到使用时长，猫小帅会帮您提醒宝宝休息，5分钟内无法继续使用数学功能", _btnHelpOfRestTime.transform);
    }

    private void OnBtnHelpOfPlayTimesClick()
    {
        ShowTip("关卡数学习完成后，猫小帅将提醒宝宝明天再来学习，第二天才可继续使用核心课程功能", _btnHelpOfPlayTimes.transform);
    }

    private void OnBtnHelpOfAudioSwitchClick()
    {
        ShowTip("点击可关闭除课程学习外过程中的其他音效", _btnHelpOfAudioSwitch.transform);
    }

    private void OnBtnHelpOfOperationNetSwitchClick()
    {
        ShowTip("流量下载开启后，4G/5G网络时下载将不再进行提示", _btnHelpOfOperationNetSwitch.transform);
    }

    private void OnBtnHelpOfRestoreResClick()
    {
        ShowTip("资源检查可帮助恢复课程的正常使用哦~", _btnHelpOfRestoreRes.transform);
    }

    /// <summary>
    /// Moves the tip under the overlay and hides the overlay. Because the tip is now a child, it is
    /// hidden too, and later local positions are taken in the overlay's space.
    /// </summary>
    private void OnBtnHelpTipClick()
    {
        _helpTipContent.transform.SetParent(_btnHelpTip.transform);
        _btnHelpTip.gameObject.SetActive(false);
    }

    private void ShowTip(string content, Transform target)
    {
        _txtHelpTip.text = content;
        // The world position is copied first, so the local y read below is the target's offset
        // within the tip's parent.
        _helpTipContent.transform.position = target.position;
        bool showTagDown = false;
        float localPosY = _helpTipContent.transform.localPosition.y;
        if (localPosY < 0)
        {
            // Checks whether the tip's bottom edge would pass half the overlay's height. Example:
            // local y -300 with rect.min.y -200 gives 500; if the overlay is 800 high, 500 > 400,
            // so the tip flips.
            if (-(localPosY + _helpTipContent.rect.min.y) > ((_btnHelpTip.transform as RectTransform).rect.height / 2))
            {
                showTagDown = true;
            }
        }
        if (showTagDown)
        {
            _helpTipTagDown.SetActive(true);
            _helpTipTagUp.SetActive(false);
            // The flipped tip shows its downward tag and is raised 160 units so it sits above the
            // target.
            _helpTipContent.localPosition += new Vector3(0, 160, 0);
        }
        else
        {
            _helpTipTagDown.SetActive(false);
            _helpTipTagUp.SetActive(true);
        }
        // The tip becomes visible only by activating the overlay, which is why OnBtnHelpTipClick
        // hides it by deactivating that same object.
        _btnHelpTip.gameObject.SetActive(true);
    }
}
