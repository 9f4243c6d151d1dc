/*
 * Turns a mouse or touch press, or the arrow keys, into a direction vector and reports it through
 * the begin, drag and end callbacks. A press moves the joystick to the touch point and shows it;
 * while the press is held, the knob follows the pointer up to JoyStickDragRadius and dir grows
 * with distance. Input stops while a CORE_GAME_CLICKSTATE broadcast has turned handling off or
 * SetIsOpenJoystick(false) was called, and these, like an application pause, end the drag and hide
 * the stick.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityFramework;

public class GameJoyStick : MonoBehaviour
{
    [HideInInspector]
    public Vector3 dirNormalize;
    [HideInInspector]
    public Vector3 dir;
    [Header("摇杆可拖动的半径")]
    public float JoyStickDragRadius = 0.5f;

    [SerializeField]
    private bool _isShowJoyStick = true;

    private Camera _camera;

    private RectTransform _joyStick;
    private RectTransform _joyStickBg;
    private RectTransform _joyStickBtn;

    private Callback<GameJoyStick> _onBeginDrag;
    private Callback<GameJoyStick> _onDrag;
    private Callback<GameJoyStick> _onEndDrag;

    private int _arrowKeyCount;
    private bool _arrowKeyActive;
    private bool _handleAble;
    private bool _isOpenJoystick;

    private bool _isTouch;
    /// <summary>
    /// The knob must be the first child of the background, which is the first child of child 0, and
    /// GameController must already hold the camera; a different setup breaks these lookups.
    /// </summary>
    private void Awake()
    {
        _camera = GameController.Instance.GameSceneCamera;
        _joyStick = transform.GetChild(0).GetComponent<RectTransform>();
        _joyStickBg = _joyStick.GetChild(0).GetComponent<RectTransform>();
        _joyStickBtn = _joyStick.GetChild(0).GetChild(0).GetComponent<RectTransform>();

        _arrowKeyCount = 1;
        _arrowKeyActive = false;
        _handleAble = true;
        _isOpenJoystick = true;
        _isTouch = false;

        dirNormalize = Vector3.zero;
        dir = Vector3.zero;
    }

    private void OnEnable()
    {
        BroadcastManager.AddListener<bool>(ENotifyID.CORE_GAME_CLICKSTATE, SetHandleAble);
    }

    private void OnDisable()
    {
        BroadcastManager.RemoveListener<bool>(ENotifyID.CORE_GAME_CLICKSTATE, SetHandleAble);
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            _isTouch = false;
            SetJoyStickActive(false);
            _onEndDrag?.Invoke(this);
        }
    }
    /// <summary>
    /// Here and in OnApplicationPause the end callback fires even when no drag was running, so end
    /// handlers must accept an end without a begin.
    /// </summary>
    private void SetHandleAble(bool handleAble)
    {
        _handleAble = handleAble;
        if (!_handleAble)
        {
            _isTouch = false;
            SetJoyStickActive(false);
            _onEndDrag?.Invoke(this);
        }
    }

    public void SetIsOpenJoystick(bool isOpenJoystick)
    {
        _isOpenJoystick = isOpenJoystick;
        if (!_isOpenJoystick)
        {
            // Unlike the pause path, end is sent only when a touch or arrow drag was active.
            if (_isTouch || _arrowKeyActive)
            {
                _onEndDrag?.Invoke(this);
            }
            _isTouch = false;
            _arrowKeyActive = false;

            _arrowKeyCount = 0;
            SetJoyStickActive(false);
        }
    }

    public void SetJoyStickActive(bool isActive)
    {
        // With _isShowJoyStick off, only the visual stays hidden; input and callbacks still run.
        if (!_isShowJoyStick)
        {
            return;
        }
        _joyStick.gameObject.SetActive(isActive);
    }

    private void Update()
    {
        if (!_handleAble || !_isOpenJoystick)
        {
            return;
        }

        // Arrow keys and an ongoing drag are handled before the press check, so on the press frame
        // begin fires but the first touch drag callback waits until the next frame.
        ArrowKeyControl();
        if (_isTouch)
        {
            JoyStickControl();
        }

        if (Input.GetMouseButtonDown(0))
        {
            _isTouch = true;
            Vector3 pos = GetTouchPos();
            pos.z = 0f;
            _joyStick.position = pos;
            SetJoyStickActive(true);
            OnBeginDragCallback();
        }

        if (Input.GetMouseButtonUp(0))
        {
            _isTouch = false;
            SetJoyStickActive(false);
            OnEndDragCallback();
        }
    }

    private void ArrowKeyControl()
    {
        // Reports the direction left from the previous frame before this frame's keys are read.
        if (_arrowKeyActive)
        {
            OnDragCallback();
        }

        // Opposite keys cancel, and diagonals are not normalized: up plus right gives (1,1,0),
        // about 1.41 long, in both dirNormalize and dir.
        Vector3 dir = Vector3.zero;
        _arrowKeyCount = 0;
        if (Input.GetKey(KeyCode.UpArrow))
        {
            dir.y++;
            ArrowKeyDown();
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            dir.y--;
            ArrowKeyDown();
        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            dir.x--;
            ArrowKeyDown();
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            dir.x++;
            ArrowKeyDown();
        }

        if (_arrowKeyActive)
        {
            // All arrow keys released: end the drag and keep the last direction.
            if (_arrowKeyCount == 0)
            {
                _arrowKeyActive = false;
                OnEndDragCallback();
                return;
            }
            dirNormalize = dir;
            this.dir = dir;
        }
    }

    private void ArrowKeyDown()
    {
        if (!_arrowKeyActive)
        {
            _arrowKeyActive = true;
            OnBeginDragCallback();
        }
        _arrowKeyCount++;
    }

    private void JoyStickControl()
    {
        Vector3 pos = GetTouchPos();
        float distance = Vector3.Distance(pos, _joyStick.position);
        dirNormalize = Vector3.Normalize(pos - _joyStick.position);
        // With radius 0.5, a pointer 2 units right gives dir (1,0,0) and the knob clamped 0.5
        // right, while 0.25 right gives dir (0.5,0,0) with the knob under the pointer; a pointer
        // exactly on the center normalizes to zero.
        if (distance >= JoyStickDragRadius)
        {
            Vector3 btnPos = _joyStick.position + dirNormalize * JoyStickDragRadius;
            _joyStickBtn.transform.position = btnPos;
            dir = dirNormalize;
        }
        else
        {
            _joyStickBtn.transform.position = pos;
            dir = dirNormalize * (distance / JoyStickDragRadius);
        }

        OnDragCallback();
    }

    private void OnBeginDragCallback()
    {
        _onBeginDrag?.Invoke(this);
    }

    private void OnDragCallback()
    {
        _onDrag?.Invoke(this);
    }

    private void OnEndDragCallback()
    {
        _onEndDrag?.Invoke(this);
    }

    public void SetOnBeginDragCallback(Callback<GameJoyStick> onBeginDrag)
    {
        _onBeginDrag = onBeginDrag;
    }

    public void SetOnDragCallback(Callback<GameJoyStick> onDrag)
    {
        _onDrag = onDrag;
    }

    public void SetOnEndDragCallback(Callback<GameJoyStick> onEndDrag)
    {
        _onEndDrag = onEndDrag;
    }

    private Vector3 GetTouchPos()
    {
        // Only the first touch is used, or the mouse when there is no touch, projected onto the
        // z = 0 plane through the camera fetched in Awake.
        Vector2 touchPos = Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;
        Vector3 screenPos = _camera.ScreenToWorldPoint(touchPos);
        screenPos.z = 0f;
        return screenPos;
    }
}
