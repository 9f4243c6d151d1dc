/*
 * Wraps a Unity Button so that one registered callback receives its clicks and gets this component
 * back, letting a shared handler tell buttons apart by CustomTag. The Button listener is added
 * once in Awake and removed in OnDestroy. The click-state broadcast is heard only between OnEnable
 * and OnDisable, and it sets _handleAble, which OnBtnClick checks before invoking the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

/// <summary>
/// 通用游戏点击事件响应器
/// </summary>
[RequireComponent(typeof(Button))]
public class GameClickResponser : MonoBehaviour
{
    /// <summary>
    /// May be assigned in the inspector; otherwise Awake falls back to the Button on the same
    /// object, which RequireComponent guarantees.
    /// </summary>
    [SerializeField]
    private Button _btn;
    /// <summary>
    /// Stops the click listener from being added twice, and lets OnDestroy remove it only if it was
    /// added.
    /// </summary>
    private bool _inited;

    [Header("自定义标识")]
    public int CustomTag;

    /// <summary>
    /// 点击回调
    /// </summary>
    private Callback<GameClickResponser> _onClick;
    /// <summary>
    /// 是否响应点击事件
    /// </summary>
    private bool _handleAble;

    private void Awake()
    {
        if (!_inited)
        {
            if (_btn == null)
            {
                _btn = gameObject.GetComponent<Button>();
            }
            _btn.onClick.AddListener(OnBtnClick);
            _inited = true;
        }
        // Clicks are accepted from the start, before any click-state broadcast arrives.
        _handleAble = true;
    }

    private void OnEnable()
    {
        // Each enable re-enables clicks and subscribes to CORE_GAME_CLICKSTATE, so game-wide input locks
        // reach this button only while it is active.
        _handleAble = true;
        // `23 02 07` 游戏推出时销毁点击事件琮值本脚本的游戏物体，会导致点击事件仍然可以触发而报错，此处简单地在脚本关闭禁用时不响应点击事件，确保切换场景时不会处理该事件
        BroadcastManager.AddListener<bool>(ENotifyID.CORE_GAME_CLICKSTATE, SetHandleAble);
    }

    private void OnDisable()
    {
        BroadcastManager.RemoveListener<bool>(ENotifyID.CORE_GAME_CLICKSTATE, SetHandleAble);
    }

    private void OnDestroy()
    {
        if (_inited)
        {
            _btn.onClick.RemoveListener(OnBtnClick);
            _onClick = null;
            _inited = false;
        }
    }

    /// <summary>
    /// 设置是否响应回调
    /// </summary>
    /// <param name="handleAble"></param>
    private void SetHandleAble(bool handleAble)
    {
        _handleAble = handleAble;
    }

    private void OnBtnClick()
    {
        if (_handleAble)
        {
            _onClick?.Invoke(this);
        }
    }

    /// <summary>
    /// Replaces any earlier callback rather than adding to it, so only one handler is kept.
    /// </summary>
    public void SetClickCallback(Callback<GameClickResponser> callback)
    {
        _onClick = callback;
    }
    public void RemoveClickCallback()
    {
        _onClick = null;
    }
}
