/*
 * Pages a horizontal ScrollRect between evenly spaced snap points. SetPageARR fills _pageArr with
 * normalized positions from 0 to 1 and stores the page-change callback. Update eases
 * horizontalNormalizedPosition toward _targetPos whenever no drag is active and no mouse button is
 * held. When a drag ends, the code picks the nearest page; if that is still the current page, it
 * steps one page in the swipe direction, then reports the index through the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 滑动设置权限
/// </summary>
public class ScrollPermitModule : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler
{
  public Scrollbar ScrollBar;
  public ScrollRect _scrollRect;
  bool _isDrag = false;
  float _targetPos = 1;
  /// <summary>
  /// Holds one normalized horizontal position per page, in ascending order from 0 to 1.
  /// </summary>
  public List<float> _pageArr = new List<float>();
  int currentIndex;
  /// <summary>
  /// 开始鼠标位置
  /// </summary>
  float mouseBeginX;
  /// <summary>
  /// 结束鼠标位置
  /// </summary>
  float mouseEndX;

  private void Start()
  {
    Init();
  }

  public void Init()
  {
    if (_pageArr.Count > 0)
    {
      _targetPos = _pageArr[0];
      _scrollRect.horizontalNormalizedPosition = 0;
      currentIndex = 0;
    }
    else
    {
      Debug.LogError("List is not Init...");
    }
    mouseBeginX = 0;
    mouseEndX = 0;
  }

  /// <summary>
  /// 设置页数
  /// </summary>
  public void SetPageARR(float count, Callback<int> callback)
  {
    touchEndCallback = callback;
    _pageArr.Clear();
    // Sets the spacing between pages: count 5 gives f = 0.25 and positions 0, 0.25, 0.5, 0.75, 1.
    // With count 1 the division yields infinity and 0 times infinity is NaN, which the last-page
    // assignment below replaces with 1.
    float f = 1 / (count - 1);
    for (int i = 0; i < count; i++)
    {
      _pageArr.Add(f * i);
    }
    // Pins the last page to exactly 1 so that float rounding in f * i cannot leave it short of the
    // right edge.
    _pageArr[_pageArr.Count - 1] = 1f;
    _targetPos = _pageArr[0];
    // Init snaps the content to position 0 immediately, while _targetPos keeps the first page's
    // value for Update to ease toward.
    Init();
  }

  void OnEndDrag()
  {
    float pos = _scrollRect.horizontalNormalizedPosition; //获得 Content 当前水平位置
    float dis = 1; // 假设“值域”是 1，也就是 ScrollBar 的 handler 处于最左或最右时的水平位置
    int i = 0; // 假设最近的是排在最前面的页
    // Nearest-page search: the starting distance of 1 spans the whole normalized range. For
    // example, pos 0.6 with pages 0, 0.25, 0.5, 0.75, 1 picks index 2 at distance 0.1.
    for (int k = 0; k < _pageArr.Count; k++)
    {
      float d = Mathf.Abs(pos - _pageArr[k]);
      if (d < dis)
      {//如果结果值小于 dis，那么是上个或后一个关卡比较近
        dis = d;
        i = k;
      }
    }

    // A short swipe that settles back on the same page still changes page. A pointer moving left
    // (begin x greater than end x) goes to the next page and one moving right goes to the previous
    // page, clamped to the valid indexes.
    if (currentIndex == i)
    {
      if ((mouseBeginX > mouseEndX))
      {
        i = Mathf.Clamp(i + 1, 0, _pageArr.Count - 1);
      }
      if ((mouseBeginX < mouseEndX))
      {
        i = Mathf.Clamp(i - 1, 0, _pageArr.Count - 1);
      }
    }

    currentIndex = i;
    _targetPos = _pageArr[currentIndex];
    mouseEndX = 0;
    mouseBeginX = 0;
    _isDrag = false;
    if (touchEndCallback != null)
    {
      touchEndCallback(currentIndex);
    }
  }


  /// <summary>
  /// 切换游戏后返回到游戏界面处理切换
  /// </summary>
  void OnApplicationFocusHandle()
  {
    // Runs the same nearest-page search as OnEndDrag but without the direction step. StopIn then
    // jumps to the page at once instead of easing, and the drag state is cleared.
    float pos = _scrollRect.horizontalNormalizedPosition; //获得 Content 当前水平位置
    float dis = 1; // 假设“值域”是 1，也就是 ScrollBar 的 handler 处于最左或最右时的水平位置
    int i = 0; // 假设最近的是排在最前面的页
    for (int k = 0; k < _pageArr.Count; k++)
    {
      float d = Mathf.Abs(pos - _pageArr[k]);
      if (d < dis)
      {//如果结果值小于 dis，那么是上个或后一个关卡比较近
        dis = d;
        i = k;
      }
    }
    currentIndex = i;
    StopIn(currentIndex);
    mouseEndX = 0;
    mouseBeginX = 0;
    _isDrag = false;
    if (touchEndCallback != null)
    {
      touchEndCallback(currentIndex);
    }
  }

  void Update()
  {
    // Each frame moves 10% of the remaining gap, so easing from 0.2 toward 0.5 gives 0.23.
    if (!_isDrag && !Input.GetMouseButton(0))
    {
      var tempV = Mathf.Lerp(_scrollRect.horizontalNormalizedPosition, _targetPos, 0.1f);//y=a+(b-a)*f(0-1)
      _scrollRect.horizontalNormalizedPosition = tempV;
    }
  }

  /// <summary>
  /// 游戏获得/失去焦点监听
  /// </summary>
  void OnApplicationFocus(bool focus)
  {
    // Only resolves the interrupted drag to a page when a drag was in progress at the focus
    // change.
    if (_isDrag)
    {
      OnApplicationFocusHandle();
    }
  }

  /// <summary>
  /// 跳向
  /// </summary>
  public void GoTo(int index)
  {
    _isDrag = false;
    // Moves to the page by easing in Update rather than jumping, unlike StopIn. index must be
    // within _pageArr.
    _targetPos = _pageArr[index];
    currentIndex = index;
  }

  /// <summary>
  /// 停止在某页
  /// </summary>
  public void StopIn(int index)
  {
    _isDrag = false;
    var pos = _pageArr[index];
    _targetPos = _pageArr[index];
    _scrollRect.horizontalNormalizedPosition = pos;
    currentIndex = index;
  }
  public void OnDrag(PointerEventData eventData)
  {
    _isDrag = true;
  }
  public void OnBeginDrag(PointerEventData eventData)
  {
    _isDrag = true;
    mouseBeginX = Input.mousePosition.x;
  }
  public void OnEndDrag(PointerEventData eventData)
  {
    // Reads Input.mousePosition rather than eventData. The x difference from OnBeginDrag gives the
    // swipe direction used by OnEndDrag().
    mouseEndX = Input.mousePosition.x;
    OnEndDrag();
  }

  /// <summary>
  /// 结束回调
  /// </summary>
  Callback<int> touchEndCallback;
}
