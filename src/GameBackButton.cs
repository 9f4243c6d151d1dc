/*
 * Routes back requests: the serialized button's click and a GAME_BACK broadcast both play the
 * click sound and broadcast BACK_INDEX_SCENE, and a SET_BACK_BTN_STATE broadcast shows or hides
 * the button. Listeners are added in OnEnable and removed in OnDisable, so a disabled object
 * reacts to neither.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityFramework;

public class GameBackButton : MonoBehaviour
{
    private const string PATH_AUDIO_CLICK = "Audio/ClickUIBtn";

    [SerializeField]
    private Button _btn;

    private void OnEnable()
    {
        if (_btn != null)
        {
            _btn.onClick.AddListener(OnClick);
        }
        BroadcastManager.AddListener(ENotifyID.GAME_BACK, OnClick);
        BroadcastManager.AddListener<bool>(ENotifyID.SET_BACK_BTN_STATE, ShowOrHideInfo);


    }

    private void OnDisable()
    {
        if (_btn != null)
        {
            _btn.onClick.RemoveListener(OnClick);
        }

        BroadcastManager.RemoveListener(ENotifyID.GAME_BACK, OnClick);
        BroadcastManager.RemoveListener<bool>(ENotifyID.SET_BACK_BTN_STATE, ShowOrHideInfo);
    }

    private void OnClick()
    {
        CommonAudioResManager.Instance.PlayAudio(PATH_AUDIO_CLICK);
        BroadcastManager.Broadcast(ENotifyID.BACK_INDEX_SCENE);
    }

    private void ShowOrHideInfo(bool isShow)
    {
        _btn.gameObject.SetActive(isShow);
    }
}
