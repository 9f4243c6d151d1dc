/*
 * Relays a 2D trigger collider's enter, stay and exit events to one callback each, set through the
 * three setters, while two flags can suppress them. The CORE_GAME_CLICKSTATE broadcast writes one
 * flag through a listener that exists only while the component is enabled. The application pause
 * callback writes the other flag. An event passes only when clicks are on and the app is not
 * paused.
 */
using UnityEngine;
using UnityFramework;

/// <summary>
/// Forwards 2D trigger events to callbacks set from outside, but drops them while input is switched
/// off by CORE_GAME_CLICKSTATE or the app is paused.
/// </summary>
public class GameTriggerResponser : MonoBehaviour
{
    private Callback<Collider2D> _onTriggerEnter;
    private Callback<Collider2D> _onTrigger;
    private Callback<Collider2D> _onTriggerExit;
    private Camera _camera;
    private bool _handleAble;
    private bool _isPause;

    private void Awake()
    {
        _camera = GameController.Instance.GameSceneCamera;
        _handleAble = true;
        _isPause = false;
    }

    private void OnEnable()
    {
        // Re-enabling always starts with clicks allowed, so an off state broadcast before the
        // component was disabled is not carried over.
        _handleAble = true;
        BroadcastManager.AddListener<bool>(ENotifyID.CORE_GAME_CLICKSTATE, SetHandleAble);
    }

    private void OnDisable()
    {
        BroadcastManager.RemoveListener<bool>(ENotifyID.CORE_GAME_CLICKSTATE, SetHandleAble);
    }

    private void OnApplicationPause(bool pause)
    {
        _isPause = pause;
    }

    private void SetHandleAble(bool handleAble)
    {
        _handleAble = handleAble;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!_handleAble || _isPause)
        {
            return;
        }

        _onTriggerEnter?.Invoke(other);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (!_handleAble || _isPause)
        {
            return;
        }

        _onTrigger?.Invoke(other);
    }


    private void OnTriggerExit2D(Collider2D other)
    {
        if (!_handleAble || _isPause)
        {
            return;
        }

        _onTriggerExit?.Invoke(other);
    }

    /// <summary>
    /// Each setter replaces the previous callback rather than adding to it, and passing null
    /// silences that event.
    /// </summary>
    public void SetOnTriggerEnter2D(Callback<Collider2D> onTriggerEnter)
    {
        _onTriggerEnter = onTriggerEnter;
    }

    public void SetOnTriggerStay2D(Callback<Collider2D> onTriggerStay)
    {
        _onTrigger = onTriggerStay;
    }

    public void SetOnTriggerExit2D(Callback<Collider2D> onTriggerExit)
    {
        _onTriggerExit = onTriggerExit;
    }
}
