/*
 * Wraps a required Button. While HandleAble is true, a click plays a sound through
 * CommonAudioResManager and then invokes the registered callbacks; while it is false, both are
 * skipped.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityFramework;

[RequireComponent(typeof(Button))]
public class UIButton : MonoBehaviour
{
    [Header("点击音效路径")]
    [SerializeField]
    private string _audioClickPath = "Audio/ClickUIBtn";
    private Button _btn;
    private Callback _onClick;

    public bool HandleAble {
        get;
        set;
    }

    private void Awake() {
        if (_btn == null) {
            _btn = gameObject.GetComponent<Button>();
        }

        _btn.onClick.AddListener(OnBtnClick);
        HandleAble = true;
    }

    private void OnDestroy() {
        _btn.onClick.RemoveListener(OnBtnClick);
    }

    private void OnBtnClick() {
        if (HandleAble) {
            // An empty path plays no sound but still runs the callbacks.
            if (!string.IsNullOrEmpty(_audioClickPath)) {
                CommonAudioResManager.Instance.PlayAudio(_audioClickPath);
            }
            _onClick?.Invoke();
        }
    }

    public void SetClickCallback(Callback callback) {
        // Callbacks are combined, so adding the same one twice makes it run twice per click.
        _onClick += callback;
    }

    public void RemoveClickCallback(Callback callback) {
        _onClick -= callback;
    }

    public void RemoveAllClickCallback() {
        _onClick = null;
    }
}
