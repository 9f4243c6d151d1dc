/*
 * Lays out a pooled list of ad items in a ScrollRect's grid container and, when paging is on,
 * turns free dragging into page-by-page snapping. Init pools and fills the items, sizes the
 * container from the grid settings, then works out the page count, each page's anchored position
 * and the page dots. A drag records its start position. On release the horizontal distance picks
 * the next, previous or nearest page, and Update eases the container there.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ADScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private RectTransform _container;
    [SerializeField] private GridLayoutGroup _gridLayoutGroup;
    [Header("单行/列有几个元素")]
    [SerializeField] private int _lineItemCount;
    [Header("单页有几个元素")]
    [SerializeField] private int _pageItemCount;
    [SerializeField] private ADItem _adPrefab;
    [SerializeField] private PageDot _pageDot;

    private List<ADItem> _items;
    private int _pageCount;
    private bool _needDragLerp = false;
    /// <summary>
    /// Holds the container's anchored position for the start of each page. Horizontal offsets are
    /// stored negative and vertical ones positive.
    /// </summary>
    private List<Vector2> _pagePositions;
    #region drag
    private bool _dragging;
    private bool _lerp;
    private Vector2 _startPosition;
    private Vector2 _lerpTo;
    private int _currentPage;
    #endregion
    public void Init(List<NetAdInfo> adList, Callback<NetAdInfo> onAdClick, bool needDragLerp)
    {
        _needDragLerp = needDragLerp;
        _scrollRect.enabled = true;
        // Every pooled item is hidden first, so only the first adList.Count items end up shown,
        // even after an earlier call with a longer list.
        PrepareItems(adList.Count);
        //设置数据
        for (int i = 0; i < adList.Count; i++)
        {
            _items[i].SetData(adList[i], onAdClick);
            _items[i].gameObject.SetActive(true);
        }
        SetContainerSize(adList.Count);
        // Paging needs a positive page size. Otherwise _pageCount keeps its earlier value (0 on a
        // fresh instance), and that is what the page dots receive below.
        if (needDragLerp && _pageItemCount > 0)
        { 
            //元素不足则关闭滑动组件
            if (adList.Count <= _pageItemCount)
            {
                _needDragLerp = false;
                _scrollRect.enabled = false;
            }
            else
            {
                // Page positions are offsets from the container's top-left, so they only line up
                // when anchors and pivot are (0, 1).
                var anchorPoint = new Vector2(0, 1);
                if (_container.anchorMax != anchorPoint || _container.anchorMin != anchorPoint || _container.pivot != anchorPoint)
                {
                    Debug.LogError("请将_container的pivot、anchorMin、anchorMax均设置为(0, 1)");
                }
                // Ceiling division: 7 ads at 3 per page give 7 % 3 = 1, so 7 / 3 + 1 = 3 pages.
                if (adList.Count % _pageItemCount == 0)
                {
                    _pageCount = adList.Count / _pageItemCount;
                }
                else
                {
                    _pageCount = adList.Count / _pageItemCount + 1;
                }
                SetPagePositions(adList.Count);
            }
        }
        //分页器
        if (_pageDot != null)
        {
            _pageDot.Init(_pageCount);
            _pageDot.GoToPage(0);
        }
    }

    private void PrepareItems(int totalCnt)
    {
        if (_items == null)
        {
            _items = new List<ADItem>();
        }
        int needCount = totalCnt - _items.Count;
        for (int i = 0; i < needCount; i++)
        {
            var item = Instantiate(_adPrefab);
            item.transform.SetParent(_container, false);
            _items.Add(item);
        }
        for (int i = 0; i < _items.Count; i++)
        {
            _items[i].gameObject.SetActive(false);
        }
    }
    private void SetContainerSize(int itemCnt)
    {
        float width;
        float height;
        // This is the number of lines, rounded up: 7 items at 2 per line give 3 + 1 = 4.
        int count = itemCnt / _lineItemCount;
        if (itemCnt % _lineItemCount > 0)
        {
            count += 1;
        }
        if (_scrollRect.horizontal)
        {
            height = _container.sizeDelta.y; ;
            // Adds both paddings, count cells and count - 1 gaps. With padding 10, cell 100,
            // spacing 20 and 4 columns: 10 + 400 + 60 + 10 = 480.
            width = _gridLayoutGroup.padding.left + count * _gridLayoutGroup.cellSize.x + (count - 1) * _gridLayoutGroup.spacing.x + _gridLayoutGroup.padding.right;
            _container.sizeDelta = new Vector2(width, height);
            _scrollRect.horizontalNormalizedPosition = 0;
        }
        else
        {
            width = _container.sizeDelta.x;
            height = +_gridLayoutGroup.padding.top + _gridLayoutGroup.cellSize.y * count + ( count - 1) * _gridLayoutGroup.spacing.y + _gridLayoutGroup.padding.bottom;
            _container.sizeDelta = new Vector2(width, height);
            _scrollRect.verticalNormalizedPosition = 1;
        }
    }
    /// <summary>
    /// Page i starts at item i * _pageItemCount, one cell-plus-spacing step per item after the
    /// padding. The last page is moved back so it ends on the final item. With 7 items, 3 per page,
    /// padding 10 and step 120, the pages sit at 10, 370 and 490.
    /// </summary>
    private void SetPagePositions(int totalCnt)
    {
        _pagePositions = new List<Vector2>();
        for (int i = 0; i < _pageCount; i++)
        {
            if(_scrollRect.horizontal)
            {
                Vector2 position;
                if (i == _pageCount - 1)
                {
                    position = new Vector2(_gridLayoutGroup.padding.left + (_gridLayoutGroup.cellSize.x + _gridLayoutGroup.spacing.x) * (totalCnt - _pageItemCount), 0);
                }
                else
                {
                    position = new Vector2(_gridLayoutGroup.padding.left + (_gridLayoutGroup.cellSize.x + _gridLayoutGroup.spacing.x) * i * _pageItemCount, 0);
                }
                // The value is negated because content further right is shown by moving the
                // container left.
                _pagePositions.Add(-position);
            }
            else
            {
                Vector2 position;
                if (i == _pageCount - 1)
                {
                    position = new Vector2(0, _gridLayoutGroup.padding.top + (_gridLayoutGroup.cellSize.y + _gridLayoutGroup.spacing.y) * (totalCnt - _pageItemCount));
                }
                else
                {
                    position = new Vector2(0, _gridLayoutGroup.padding.top + (_gridLayoutGroup.cellSize.y + _gridLayoutGroup.spacing.y) * i * _pageItemCount);
                }
                _pagePositions.Add(position);
            }
        }
    }
    #region drag implements
    /// <summary>
    /// Stops any running snap so Update does not pull against the finger.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if(!_needDragLerp)
        {
            return;
        }
        _lerp = false;
        _dragging = false;
    }
    public void OnDrag(PointerEventData eventData)
    {
        if (!_needDragLerp)
        {
            return;
        }
        if (!_dragging)
        {
            _dragging = true;
            _startPosition = _container.anchoredPosition;
        }
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!_needDragLerp)
        {
            return;
        }
        // Only x is compared, so a positive distance means the content moved left. Going from -370
        // to -720 gives 350, which is past 300, so the next page is chosen. Shorter drags snap to
        // the nearest page.
        float dis = _startPosition.x - _container.anchoredPosition.x;
        if (Mathf.Abs(dis) > 300)
        {
            if (dis > 0)
            {
                LerpToPage(_currentPage + 1);
            }
            else
            {
                LerpToPage(_currentPage - 1);
            }
        }
        else
        {
            LerpToPage(GetNearestPage());
        }
        _dragging = false;
    }
    private void Update()
    {
        if(_lerp)
        {
            // Vector2.Lerp clamps the factor at 1, and each frame closes a share of the gap, about
            // a sixth at 60 fps.
            float smooth = Mathf.Min(10 * Time.deltaTime, 30);
            _container.anchoredPosition = Vector2.Lerp(_container.anchoredPosition, _lerpTo, smooth);
            // Below a squared distance of 1 the container snaps exactly and the ScrollRect's
            // velocity is cleared, so inertia does not carry it off the page.
            if(Vector2.SqrMagnitude(_container.anchoredPosition - _lerpTo) < 1)
            {
                _container.anchoredPosition = _lerpTo;
                _lerp = false;
                _scrollRect.velocity = Vector2.zero;
            }
        }
    }
    /// <summary>
    /// On a tie the lower index wins. _currentPage comes back only when there are no pages.
    /// </summary>
    private int GetNearestPage()
    {
        var pos = _container.anchoredPosition;
        float minDis = float.MaxValue;
        int index = _currentPage;
        for (int i = 0; i < _pagePositions.Count; i++)
        {
            var dis = Vector2.SqrMagnitude(pos - _pagePositions[i]);
            if(dis < minDis)
            {
                minDis = dis;
                index = i;
            }
        }
        return index;
    }
    private void LerpToPage(int aPageIndex)
    {
        // Clamping keeps swipes past either end on the first or last page; -1 becomes 0.
        aPageIndex = Mathf.Clamp(aPageIndex, 0, _pageCount - 1);
        _lerpTo = _pagePositions[aPageIndex];
        _lerp = true;
        _currentPage = aPageIndex;
        if (_pageDot != null)
        {
            _pageDot.GoToPage(_currentPage);
        }
    }
    #endregion
}
