/*
 * Keyboard and joystick focus navigation for UI. FocusItems register into containers keyed by
 * their FocusRoot string; containers can be activated or paused, and the available items are those
 * of all active containers in registration order. Each frame Update maps the arrow keys to
 * GetAdjacentItem on the current item and passes the result to Focus, which moves focus and the
 * tip object. When nothing is focused, an arrow press picks a preferred item or the first
 * available one through RefreshFocusState. The single instance is set in Awake, kept across scene
 * loads, and turns off the EventSystem's own navigation events so arrow keys are handled only
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

using DG.Tweening;

/// <summary>
/// 焦点框管理类
/// </summary>
public class FocusManager : MonoBehaviour
{
    /// <summary>
    /// 焦点框单例
    /// </summary>
    private static FocusManager _instance;
    /// <summary>
    /// Null until Awake has run; a later Awake replaces it.
    /// </summary>
    public static FocusManager Instance { get { return _instance; } }

    /// <summary>
    /// 焦点框对象
    /// </summary>
    [Header("提示手势")]
    [SerializeField]
    GameObject FocusTipObj;

    [Header("拖拽目标区域选中框")]
    [SerializeField]
    Transform SelectTipObj;

    [SerializeField]
    private Camera Camera;

    /// <summary>
    /// 路由容器
    /// </summary>
    private List<FocusCotainer> _focusContainers = new List<FocusCotainer>();

    /// <summary>
    /// 当前获得焦点的FocusItem
    /// </summary>
    private FocusItem _currentFocusItem;
    
    private void Awake()
    {
        _instance = this;

        DontDestroyOnLoad(this.gameObject);

        // Requires an EventSystem to exist when Awake runs.
        EventSystem.current.sendNavigationEvents = false;
    }

    private void Update()
    {
        //如果按下了方向键
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            OnKeyUpClick();
        }
        // 向下
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            // The arrow checks form one else-if chain, so at most one direction is handled per
            // frame, in the order up, down, left, right, then confirm.
            OnKeyDownClick();
        }
        // 向左
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            OnKeyLeftClick();
        }
        // 向右
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            OnKeyRightClick();
        }
        // 确定
        else if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown((KeyCode)10))
        {
            // Confirm through JoystickButton0 or key code 10.
            OnKeyConfirmClick();
        }

        // Outside the chain, so Return is also handled in a frame where an arrow or another
        // confirm key was.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            OnKeyConfirmClick();
        }

        // Items flagged IsUpatePos have the tip snapped to them every frame while the tip is
        // visible.
        if (_currentFocusItem != null && _currentFocusItem.IsUpatePos)
        {
            if (FocusTipObj.activeSelf)
            {
                MoveTipObj(_currentFocusItem.GetPosition(), true);
            }
        }
    }

    /// <summary>
    /// 创建通知容器
    /// </summary>
    /// <param name="item"></param>
    public void Register(FocusItem item)
    {
        if (item == null) return;

        // Containers are created on first registration for a root and are not removed when they
        // empty.
        var cache = GetContainer(item.FocusRoot);
        if (cache == null)
        {
            cache = new FocusCotainer(item.FocusRoot);
            _focusContainers.Add(cache);
        }

        cache.AddFocusItem(item);
    }

    public void UnRegister(FocusItem item)
    {
        if (item == null) return;

        var cache = GetContainer(item.FocusRoot);

        if (cache != null)
        {
            cache.RomoveFocusItem(item);
        }

        // Removing the focused item moves focus to another available item, or clears focus when
        // none remain.
        if (_currentFocusItem == item)
        {
            _currentFocusItem.OnLoseFocus();
            _currentFocusItem = null;

            //刷新焦点状态
            RefreshFocusState(GetAvailableItems());
        }
    }

    /// <summary>
    /// 改变当前焦点
    /// </summary>
    /// <param name="item"></param>
    public void Focus(FocusItem item)
    {
        // Null is ignored, so an adjacent-item lookup that returns null leaves focus where it is.
        if (item == null) return;

        // Refocusing the same item still calls OnLoseFocus before OnFocus on it.
        if (_currentFocusItem != null)
        {
            //当前焦点UI失去焦点
            _currentFocusItem.OnLoseFocus();
        }

        //聚焦目标UI
        item.OnFocus();

        //调整焦点框位置、尺寸
        MoveTipObj(item.GetPosition(), item.IsUpatePos);
        // The tip is positioned before being shown, so a hidden tip jumps straight to the item
        // instead of sliding from its old spot.
        ShowOrHideTipObj(true);

        _currentFocusItem = item;
    }

    /// <summary>
    /// 修改容器状态：启用、暂停
    /// </summary>
    public void SetActivateState(string focusRoot, bool isAvtivate)
    {
        // Skips starting the coroutine when this object is gone.
        if(this.gameObject == null) return;
        StartCoroutine(IE_SetActivateState(focusRoot, isAvtivate));
    }

    IEnumerator IE_SetActivateState(string focusRoot, bool isAvtivate)
    {
        // Waits until the end of the frame, so items registered earlier in the same frame are
        // present when the container is looked up.
        yield return new WaitForEndOfFrame();
        var cache = GetContainer(focusRoot);

        if (cache != null)
        {
            // Activating refocuses within that container's items; deactivating refocuses among all
            // remaining active items.
            cache.SetActivateState(isAvtivate);
            //刷新焦点状态
            if (isAvtivate)
            {
                RefreshFocusState(cache.Items);
            }
            else
            {
                RefreshFocusState(GetAvailableItems());
            }
        }
        else
        {
            // Activating an unknown root clears focus; deactivating one does nothing.
            if (isAvtivate == true) ClearCurrentFocus();
        }
    }

    /// <summary>
    /// 刷新焦点状态
    /// </summary>
    private void RefreshFocusState(List<FocusItem> items)
    {
        // Picks the first IsPreferent item in list order, else index 0; e.g. items [A,
        // B(preferent), C] focus B.
        if (items.Count > 0)    //当前可用容器不为空
        {
            bool isFind = false;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].IsPreferent)
                {
                    Focus(items[i]);
                    isFind = true;
                    break;
                }
            }
            if (!isFind)
            {
                Focus(items[0]);
            }
        }
        else
        {
            bool isFind = false;
            for (int i = 0; i < _focusContainers.Count; i++)
            {
                // An empty list falls back to the first active, non-empty container in
                // registration order; that recursion gets a non-empty list, so it goes at most one
                // level deep.
                if (_focusContainers[i].IsActivate && _focusContainers[i].Items.Count > 0)
                {
                    isFind = true;
                    RefreshFocusState(_focusContainers[i].Items);
                    break;
                }
            }
            if (!isFind)
            {
                ClearCurrentFocus();
            }
        }
    }

    /// <summary>
    /// 清空焦点
    /// </summary>
    private void ClearCurrentFocus()
    {
        if (_currentFocusItem != null)
        {
            _currentFocusItem.OnLoseFocus();
            _currentFocusItem = null;
        }
        ShowOrHideTipObj(false);
    }

    /// <summary>
    /// 按上键
    /// </summary>
    private void OnKeyUpClick()
    {
        if (_currentFocusItem != null)
        {
            //寻找当前UI的上一个UI
            Focus(_currentFocusItem.GetAdjacentItem(FocusDirection.Up, GetAvailableItems()));
        }
        else
        {
            RefreshFocusState(GetAvailableItems());
        }
    }

    /// <summary>
    /// 按下键
    /// </summary>
    private void OnKeyDownClick()
    {
        if (_currentFocusItem != null)
        {
            //寻找当前UI的下一个UI
            Focus(_currentFocusItem.GetAdjacentItem(FocusDirection.Down, GetAvailableItems()));
        }
        else
        {
            RefreshFocusState(GetAvailableItems());
        }
    }

    private void OnKeyLeftClick()
    {
        if (_currentFocusItem != null)
        {
            //寻找当前UI的左边UI
            Focus(_currentFocusItem.GetAdjacentItem(FocusDirection.Left, GetAvailableItems()));
        }
        else
        {
            RefreshFocusState(GetAvailableItems());
        }
    }

    private void OnKeyRightClick()
    {
        if (_currentFocusItem != null)
        {
            //寻找当前UI的右边UI
            Focus(_currentFocusItem.GetAdjacentItem(FocusDirection.Right, GetAvailableItems()));
        }
        else
        {
            RefreshFocusState(GetAvailableItems());
        }
    }

    /// <summary>
    /// 按确定键
    /// </summary>
    private void OnKeyConfirmClick()
    {
        if (_currentFocusItem != null)
        {
            _currentFocusItem.Confirm();
        }
    }

    /// <summary>
    /// 寻找指定节点
    /// </summary>
    /// <param name="focusRoot"></param>
    /// <returns></returns>
    private FocusCotainer GetContainer(string focusRoot)
    {
        if (_focusContainers == null) return null;

        for (int i = 0; i < _focusContainers.Count; i++)
        {
            // Linear search returning the first container whose root equals focusRoot.
            if (_focusContainers[i].FocusRooot.Equals(focusRoot))
            {
                return _focusContainers[i];
            }
        }

        return null;
    }

    /// <summary>
    /// 获取可用的焦点框
    /// </summary>
    /// <returns></returns>
    private List<FocusItem> GetAvailableItems()
    {
        // Built fresh on each call, ordered by container registration, then by item order within
        // each container.
        List<FocusItem> list = new List<FocusItem>();

        for (int i = 0; i < _focusContainers.Count; i++)
        {
            if (_focusContainers[i].IsActivate)
            {
                list.AddRange(_focusContainers[i].Items);
            }
        }

        return list;
    }

    /// <summary>
    /// 显示或者隐藏提示对象
    /// </summary>
    /// <param name="isShow"></param>
    private void ShowOrHideTipObj(bool isShow)
    {
        if (FocusTipObj == null) return;
        FocusTipObj.SetActive(isShow);
    }

    /// <summary>
    /// 移动提示
    /// </summary>
    /// <param name="targetPos"></param>
    /// <param name="immediate"></param>
    private void MoveTipObj(Vector3 targetPos, bool immediate)
    {
        if (FocusTipObj == null) return;

        // ScreenToWorldPoint uses the z component as distance from the camera, so the z of the
        // given position matters.
        targetPos = Camera.ScreenToWorldPoint(targetPos);

        // Stops any earlier move so tweens do not overlap.
        FocusTipObj.transform.DOKill();

        // Slides over 0.2 s only when not immediate and already visible; otherwise it jumps.
        if (!immediate && FocusTipObj.activeSelf)
        {
            // SetUpdate(true) makes the slide ignore Time.timeScale.
            FocusTipObj.transform.DOMove(targetPos, 0.2f).SetUpdate(true);
        }
        else
        {
            FocusTipObj.transform.position = targetPos;
        }
    }

    /// <summary>
    /// Converted from screen to world the same way as the focus tip, then placed and shown without
    /// a tween.
    /// </summary>
    public void ShowSelectTip(Vector3 targetPos)
    {
        if (SelectTipObj == null) return;
        
        targetPos = Camera.ScreenToWorldPoint(targetPos);

        SelectTipObj.transform.position = targetPos;        
        SelectTipObj.gameObject.SetActive(true);
    }

    public void HideSelectTip()
    {
        if (SelectTipObj == null) return;
        
        SelectTipObj.gameObject.SetActive(false);
    }
}
