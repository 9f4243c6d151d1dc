/*
 * Makes a UI element draggable as a game answer: it follows the pointer through the game scene
 * camera, and on drop, or on every move when CheckWhenDraging is set, it is tested against
 * TargetAreas. A hit marks the drag over, snaps the element to the matching TargetPos and passes
 * the area index to the right callback. A miss calls the wrong callback and leaves the element
 * where it was dropped. _handleAble follows the click-state broadcast while enabled, and
 * _isDraging and _isDragOver decide which pointer events reach their callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityFramework;

/// <summary>
/// 通用游戏拖拽事件响应器
/// </summary>
public class GameDragResponser : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// An empty or null list makes any drop a hit on index 0.
    /// </summary>
    [Header("目标区域范围(不设置代表放手即答对)")]
    public List<RectTransform> TargetAreas;
    /// <summary>
    /// Indexed like TargetAreas; a missing or null entry leaves the element where it was dropped.
    /// </summary>
    [Header("目标位置(不设置则留在当前位置)")]
    public List<RectTransform> TargetPos;
    [Header("是否在拖动过程中检测目标区域")]
    public bool CheckWhenDraging;
    [Header("自定义标识")]
    public int CustomTag;

    private Camera _camera;
    private RectTransform _rect;

    /// <summary>
    /// 鼠标按下(未拖动)回调
    /// </summary>
    private Callback<GameDragResponser> _onPointerDown;
    public Callback<GameDragResponser> OnPointerDownCallback { get { return _onPointerDown; } }
    /// <summary>
    /// 鼠标起来(未拖动)回调
    /// </summary>
    private Callback<GameDragResponser> _onPointerUp;
    /// <summary>
    /// 开始拖拽回调
    /// </summary>
    private Callback<GameDragResponser> _onBeginDrag;
    public Callback<GameDragResponser> OnBeginDragCallback { get { return _onBeginDrag; } }
    /// <summary>
    /// 拖拽正确回调
    /// </summary>
    private Callback<int> _onDragRight;
    public Callback<int> OnDragRightCallback { get { return _onDragRight; } }
    /// <summary>
    /// 拖拽错误回调
    /// </summary>
    private Callback _onDragWrong;
    public Callback OnDragWrongCallback { get { return _onDragWrong; } }
    /// <summary>
    /// 拖拽归位回调
    /// </summary>
    private Callback _onReset;
    /// <summary>
    /// 是否响应拖拽
    /// </summary>
    private bool _handleAble;

    /// <summary>
    /// 是否正在拖拽
    /// </summary>
    private bool _isDraging;
    /// <summary>
    /// 是否已拖拽过
    /// </summary>
    private bool _isDragOver;
    /// <summary>
    /// 是否可拖动（未关闭脚本、响应拖拽、未拖拽过）
    /// </summary>
    public bool CanDrag { get { return enabled && _handleAble && !_isDragOver; } }
    /// <summary>
    /// 复位后的原始位置
    /// </summary>
    private Vector3 _originPos;

    public bool IsDragOver { set { _isDragOver = value; } }

    private void Awake()
    {
        // GameController must have woken first, since its camera is read here.
        _camera = GameController.Instance.GameSceneCamera;
        _rect = GetComponent<RectTransform>();
        // Start position for Reset; Reset(true) replaces it with the current position.
        _originPos = _rect.position;
        _handleAble = true;
    }

    private void OnEnable()
    {
        _handleAble = true;
        BroadcastManager.AddListener<bool>(ENotifyID.CORE_GAME_CLICKSTATE, SetHandleAble);
    }

    private void OnDisable()
    {
        BroadcastManager.RemoveListener<bool>(ENotifyID.CORE_GAME_CLICKSTATE, SetHandleAble);
    }

    /// <summary>
    /// 游戏退出到后台时结束当前拖拽事件（防止最小化程序再回来时会卡在线上）
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            // Only on resume, and only for a drag still in progress, the drag is cleared and
            // reported as a miss.
            if (!_isDragOver && _isDraging)
            {
                _isDraging = false;
                _onDragWrong?.Invoke();
            }
        }
    }

    /// <summary>
    /// 设置是否响应拖拽
    /// </summary>
    /// <param name="handleAble"></param>
    private void SetHandleAble(bool handleAble)
    {
        _handleAble = handleAble;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_handleAble && !_isDragOver)
        {
            _onPointerDown?.Invoke(this);
        }
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // Only drags started here set _isDraging, so OnDrag and OnEndDrag ignore drags begun while
        // input was locked or after a hit.
        if (_handleAble && !_isDragOver)
        {
            _isDraging = true;
            _onBeginDrag?.Invoke(this);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_isDraging)
        {
            // 拖拽过程中
            Vector3 mousePos = _camera.ScreenToWorldPoint(eventData.position);
            // The z from the camera conversion is dropped, so only x and y follow the pointer.
            mousePos.z = 0;
            _rect.position = mousePos;

            if (CheckWhenDraging && _handleAble)
            {
                // 设置每次拖动都检测碰撞，如果有目标区域，则百分百命中后结束拖拽，设置为已答过/已结束拖拽；没有目标区域则不响应
                if (CheckArriveTarget() is int i && i != -1)
                {
                    _isDragOver = true;
                    // Clearing _isDraging as well makes the later OnEndDrag return early, so the
                    // hit is not reported twice.
                    _isDraging = false;
                    SetTargetPos(i);
                    _onDragRight?.Invoke(i);
                }
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A press without a drag; once a drag has begun, lifting the pointer is handled by
        // OnEndDrag instead.
        if (_handleAble && !_isDragOver && !_isDraging)
        {
            _onPointerUp?.Invoke(this);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!_isDraging)
        {
            // `24 03 15` 解决拖动到一半，失去焦点后恢复，会自动拖动的问题
            return;
        }
        _isDraging = false;
        // 自动判断选正确后，防止点击一直推，连续多次还停留在原位
        if (_isDragOver)
        {
            return;
        }
        // 检查是否在目标区域内
        if (CheckArriveTarget() is int i && i != -1)
        {
            _isDragOver = true;
            SetTargetPos(i);
            // 拖拽正确
            _onDragRight?.Invoke(i);
        }
        else
        {
            // 拖拽错误
            _onDragWrong?.Invoke();
        }
    }

    /// <summary>
    /// 检查到达目标区域数组index,未碰撞到任何区域返回-1
    /// </summary>
    /// <returns></returns>
    private int CheckArriveTarget()
    {
        if (TargetAreas != null && TargetAreas.Count > 0)
        {
            for (int i = 0; i < TargetAreas.Count; i++)
            {
                if (TargetAreas[i] != null)
                {
                    // Areas are tried in list order and the first that contains the element's
                    // position wins; null entries are skipped.
                    if (RectTransformUtility.RectangleContainsScreenPoint(TargetAreas[i], _rect.position))
                        return i;
                }
            }
            // Every area was missed; callers treat -1 as a wrong drop.
            return -1;
        }
        else
        {
            // 拖拽答对
            return 0;
        }
    }

    private void SetTargetPos(int index)
    {
        // The count check means a shorter TargetPos list leaves later hits where they were
        // dropped.
        if (TargetPos != null && TargetPos.Count > index)
        {
            if (TargetPos[index] != null)
            {
                _rect.position = TargetPos[index].position;
            }
        }
    }

    /// <summary>
    /// 设置物体回到原始位置（并移除拖拽答对的标志）
    /// </summary>
    public void Reset(bool useCurrentPos = false)
    {
        // With true the element stays put and that spot becomes the new origin; otherwise it jumps
        // back to the origin. Both clear _isDragOver so it can be dragged again.
        if (useCurrentPos)
        {
            _originPos = _rect.position;
        }
        else
        {
            _rect.position = _originPos;
        }
        _isDragOver = false;
        // 执行游戏类型脚本传来的重置回调
        _onReset?.Invoke();
    }

    /// <summary>
    /// Each setter replaces the previous callback; passing null turns that event off.
    /// </summary>
    public void SetOnBeginDragCallback(Callback<GameDragResponser> onBeginDrag)
    {
        _onBeginDrag = onBeginDrag;
    }
    public void SetOnDragRightCallback(Callback<int> onDragRight)
    {
        _onDragRight = onDragRight;
    }
    public void SetOnDragWrongCallback(Callback onDragWrong)
    {
        _onDragWrong = onDragWrong;
    }
    public void SetOnPointerDownCallback(Callback<GameDragResponser> onPointerDown)
    {
        _onPointerDown = onPointerDown;
    }
    public void SetOnPointerUpCallback(Callback<GameDragResponser> onPointerUp)
    {
        _onPointerUp = onPointerUp;
    }
    public void SetOnResetCallback(Callback onReset)
    {
        _onReset = onReset;
    }
}
