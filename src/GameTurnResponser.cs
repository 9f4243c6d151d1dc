/*
 * Turns pointer drags into a rotation of this object about its Z axis and reports it through
 * callbacks. OnBeginDrag resets the turn counters and records the vector from the object to the
 * finger. Each OnDrag converts the finger position to a target angle, and Rotate applies it and
 * accumulates RotateBy, the signed total turned since the drag began, counting whole revolutions.
 * The CORE_GAME_CLICKSTATE broadcast and application pause gate the handlers, and resuming from a
 * pause mid-drag ends the drag with the end-turn callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityFramework;

public class GameTurnResponser : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    private Callback<GameTurnResponser> _onPointerDown;
    private Callback<GameTurnResponser> _onPointerUp;
    private Callback<GameTurnResponser> _onBeginTurn;
    private Callback<GameTurnResponser> _onTurn;
    private Callback<GameTurnResponser> _onEndTurn;

    private Camera _camera;

    public Callback<GameTurnResponser> OnPointerDownCallback
    {
        get { return _onPointerDown; }
    }

    public Callback<GameTurnResponser> OnPointerUpCallback
    {
        get { return _onPointerUp; }
    }

    public Callback<GameTurnResponser> OnBeginTurnCallback
    {
        get { return _onBeginTurn; }
    }

    public Callback<GameTurnResponser> OnEndTurnCallback
    {
        get { return _onEndTurn; }
    }

    private bool _isPause;
    private bool _isDraging;
    private bool _handleAble = true;

    /// <summary>
    /// 当旋转值
    /// </summary>
    [HideInInspector] public float RotateBy;

    public bool IsCanTurn
    {
        get => _handleAble && !_isPause;
    }

    public bool IsDraging
    {
        // Write-only, so outside code can cancel a drag: while it is false, OnDrag and OnEndDrag
        // do nothing.
        set => _isDraging = value;
    }

    /// <summary>
    /// 是否需要跟随手指
    /// </summary>
    [Header("是否需要跟随手指")]
    public bool NeedFollowFingerPos;

    /// <summary>
    /// 角度为0时指向的方向
    /// </summary>
    [Header("角度为0时指向的方向")]
    public Vector3 ZeroAngleVector;

    /// <summary>
    /// 自定义标识
    /// </summary>
    [Header("自定义标识")] public int CustomTag;
    
    /// <summary>
    /// Whole revolutions crossed during the current drag, stepped by Rotate when the stored angle
    /// wraps past 0/360.
    /// </summary>
    private int _turns;
    private Vector3 _startAngle;
    private Vector3 _startVector;

    private void Awake()
    {
        _camera = GameController.Instance.GameSceneCamera;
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
        this._isPause = pauseStatus;
        // OnEndDrag is ignored while paused, so a drag interrupted by a pause is closed here on
        // resume instead.
        if (!pauseStatus && _isDraging)
        {
            _isDraging = false;
            OnEndTurnCallback?.Invoke(this);
        }
    }

    private void SetHandleAble(bool handleAble)
    {
        _handleAble = handleAble;
    }

    /// <summary>
    /// Called at the start of every drag so RotateBy measures only that drag, relative to the angle
    /// the object holds now.
    /// </summary>
    public void Init()
    {
        RotateBy = 0;
        _turns = 0;
        _startAngle = transform.localEulerAngles;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_handleAble)
        {
            _startVector = _camera.ScreenToWorldPoint(eventData.position) - transform.position;
            _startVector.z = 0;
            _startAngle = transform.localEulerAngles;
            OnPointerDownCallback?.Invoke(this);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Skipped during a drag, so a press that became a drag reports through the end-turn
        // callback instead of pointer-up.
        if (_handleAble && !_isPause && !_isDraging)
        {
            OnPointerUpCallback?.Invoke(this);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (_handleAble)
        {
            Init();
            _isDraging = true;
            _startVector = _camera.ScreenToWorldPoint(eventData.position) - transform.position;
            _startVector.z = 0;
            OnBeginTurnCallback?.Invoke(this);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!_isDraging || _isPause)
        {
            return;
        }

        Vector3 newV3 = _camera.ScreenToWorldPoint(eventData.position);
        Vector3 targetVector = newV3 - transform.position;
        targetVector.z = 0f;
        float angle = 0;
        if (NeedFollowFingerPos)
        {
            // Absolute mode: the angle between ZeroAngleVector and the finger, signed by the Z of
            // their cross product, positive when the finger lies counterclockwise. For example,
            // zero vector (1,0,0) and finger at (0,-1,0) give -90.
            Vector3 cross = Vector3.Cross(ZeroAngleVector, targetVector);
            float d_angle = Vector3.Angle(ZeroAngleVector, targetVector);
            angle = cross.z > 0 ? d_angle : -d_angle;
        }
        else
        {
            // Relative mode: the object keeps its offset to the finger, adding the signed turn
            // from the start vector to the angle held when the drag began.
            Vector3 cross = Vector3.Cross(_startVector, targetVector);
            float d_angle = Vector3.Angle(_startVector, targetVector);
            angle = cross.z > 0 ? _startAngle.z + d_angle : _startAngle.z - d_angle;
        }

        Rotate(angle);
    }

    public void Rotate(float angle)
    {
        Vector3 start = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(0, 0, angle);
        // localEulerAngles.z reads back in 0 to 360, so a jump of more than 300 degrees means the
        // angle wrapped rather than turned that far. Example: start angle 0, previous 5, and new
        // -10, which is stored as 350. The deltaAngle of 345 decrements _turns, and RotateBy
        // becomes -360 + 350 = -10.
        float deltaAngle = transform.localEulerAngles.z - start.z;
        float dAngle = transform.localEulerAngles.z - _startAngle.z;
        if (deltaAngle > 300)
        {
            _turns--;
        }
        else if (deltaAngle < -300)
        {
            _turns++;
        }

        RotateBy = _turns * 360 + dAngle;
        _onTurn?.Invoke(this);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (_isDraging && !_isPause)
        {
            _isDraging = false;
            OnEndTurnCallback?.Invoke(this);
        }
    }

    public void SetZeroAngleVector(Vector3 zeroAngleVector)
    {
        ZeroAngleVector = zeroAngleVector;
    }

    public void SetOnPointDownCallback(Callback<GameTurnResponser> onPointerDown)
    {
        _onPointerDown = onPointerDown;
    }

    public void SetOnPointUpCallback(Callback<GameTurnResponser> onPointerUp)
    {
        _onPointerUp = onPointerUp;
    }

    public void SetOnBeginTurnCallback(Callback<GameTurnResponser> onBeginTurn)
    {
        _onBeginTurn = onBeginTurn;
    }

    public void SetOnTurnCallback(Callback<GameTurnResponser> onTurn)
    {
        _onTurn = onTurn;
    }

    public void SetOnEndTurnCallback(Callback<GameTurnResponser> onEndTurn)
    {
        _onEndTurn = onEndTurn;
    }
}
