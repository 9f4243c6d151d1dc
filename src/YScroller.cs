/*
 * Creates only the list cells that fall inside the visible part of a ScrollRect, and reuses them
 * as the list scrolls. Awake replaces the ScrollRect content with a generated Container under a
 * RectMask2D, plus an inactive RecyclePool that holds the prefab. SetData computes a size and a
 * top-left position for each data index. Each scroll event maps the normalized scroll value to a
 * range of data indices, and Update then recycles cells outside that range and fills cells
 * entering it through the caller's callbacks. JumpToPos moves the container with a DOTween tween
 * and recomputes the range when the tween completes. Release clears all state and destroys the
 * cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Called when a cell is shown for a data index, and again for each active cell on a content
/// refresh.
/// </summary>
public delegate void SetYScrollCellView(YScrollerCellView scrollCellView, int dataIndex);
/// <summary>
/// Called after the cell has been moved into the pool, while DataIndex still holds its old value.
/// </summary>
public delegate void OnYScrollCellRecycle(YScrollerCellView scrollCellView);
public delegate void OnYScrollValueChange(Vector2 value);

/// <summary>
/// 滑动列表循环利用类
/// Use requirement: All cell size are same, and not support dynamic change cell size.
/// default ScrollRect dir is vertical
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class YScroller : MonoBehaviour
{
    public enum EScrollDirection
    {
        Vertical,
        Horizontal,        
    }

    [SerializeField]
    private EScrollDirection _direction;
    /// <summary>
    /// Screen adaptation runs only in Awake; the height option is checked only when the width
    /// option is off.
    /// </summary>
    [SerializeField]
    private bool _adaptScreenWidth;
    [SerializeField]
    private bool _adaptScreenHeight;
    /// <summary>
    /// x is the gap between columns and y is the gap between rows, in the same units as sizeDelta.
    /// </summary>
    [SerializeField]
    private Vector2 _spacing;
    [SerializeField]
    private RectOffset _padding;

    [SerializeField]
    private YScrollerCellView _cellViewPrefab;

    /// <summary>
    /// A margin added on both sides of the viewport when computing the visible range, so cells
    /// appear slightly before they scroll into view.
    /// </summary>
    [SerializeField]
    private Vector2 _showOffset;

    private SetYScrollCellView _setCellView;
    private OnYScrollCellRecycle _onCellRecycle;
    private OnYScrollValueChange _onScrollValueChange = null;

    /// <summary>
    /// Set by SetData and Refresh, and consumed in Update, which re-runs the content callback on
    /// every active cell.
    /// </summary>
    private bool _needRefreshCellContent = false;
    private int _dataCount;

    private ScrollRect _scrollRect;
    private RectTransform _scrollRectTransform;
    private RectTransform _container;
    private RectTransform _recyclePool;

    /// <summary>
    /// Holds one size per data index. _InitColAndRow rewrites these sizes so that cells in the same
    /// column share a width and cells in the same row share a height. A caller's custom array is
    /// stored by reference, so those writes change it.
    /// </summary>
    private Vector2[] _cellSizeArray;
    private int _colCount;
    private int _rowCount;

    private bool _isInited = false;
    private bool _isPrepared = false;
    private bool _needRefresh = false;

    /// <summary>
    /// The range wanted by the latest position calculation. The _active pair holds the range
    /// actually on screen, or -1 when nothing is shown.
    /// </summary>
    private int _startIndex;
    private int _endIndex;
    private int _activeStartIndex = -1;
    private int _activeEndIndex = -1;

    /// <summary>
    /// The anchored top-left position of each data index inside the container; y values are
    /// negative going down.
    /// </summary>
    private Vector2[] _cellPosList;

    /// <summary>
    /// Every cell ever instantiated. A cell's CellIndex is its slot here, and _recycleList and
    /// _activeList store these slots.
    /// </summary>
    protected List<YScrollerCellView> _allCells;
    private List<int> _recycleList;
    private List<int> _activeList;

    /// <summary>
    /// An index requested by JumpToPos before any positions exist; the first SetData jumps there,
    /// and -1 is clamped to 0.
    /// </summary>
    private int _initPosIndex = -1;

    void Awake()
    {
        _PrepareBaseComponents();
    }

    void Update()
    {        
        // Both refreshes are deferred to the next frame, so several scroll events or SetData calls
        // in one frame cost a single pass.
        if (_needRefresh)
        {
            _RefreshActive();
        }

        if (_needRefreshCellContent)
        {
            _RefreshCellContent();
        }
    }

    /// <summary>
    /// On the first call the method jumps with zero duration to the stored index. Later calls keep
    /// the current container position and recompute the range from it right away.
    /// </summary>
    public void SetData(int dataCount, Vector2[] customCellSizeArray = null)
    {
        _dataCount = dataCount;
        if (_isInited)
        {
            _Init(customCellSizeArray);
            _RefreshShowIndex();
        }
        else
        {
            _Init(customCellSizeArray);
            JumpToPos(_initPosIndex, 0);
        }
            
        _needRefresh = true;
        _needRefreshCellContent = true;
    }

    public void SetOnCellViewShowCallback(SetYScrollCellView setCellContentWhenActive)
    {
        _setCellView = setCellContentWhenActive;
    }

    public void SetOnCellRecycleCallback(OnYScrollCellRecycle onCellRecycle)
    {
        _onCellRecycle = onCellRecycle;
    }

    public void SetOnScrollValueChangeCallback(OnYScrollValueChange onScrollerValueChange)
    {
        _onScrollValueChange = onScrollerValueChange;
    }

    /// <summary>
    /// Only re-runs the content callback; the layout and the visible range stay as they are.
    /// </summary>
    public void Refresh()
    {
        _needRefreshCellContent = true;
    }

    /// <summary>
    /// 当前可视区域的开始位置
    /// </summary>
    public int ShowStartIndex
    {
        get { return _activeStartIndex; }
    }

    /// <summary>
    /// 当前可视区域的结束位置
    /// </summary>
    public int ShowEndIndex
    {
        get { return _activeEndIndex; }
    }

    /// <summary>
    /// 返回某个数据Index的item的position
    /// </summary>
    public Vector3 GetItemPos(int dataIndex)
    {
        // The scan has no break, so the last match wins. The result is Vector3.zero when no cell
        // currently shows dataIndex.
        Vector3 pos = Vector3.zero;
        for (int i = 0; i < _allCells.Count; i++)
        {
            if (_allCells[i].DataIndex == dataIndex)
            {
                pos = _allCells[i].transform.position;
            }
        }
        return pos;
    }

    /// <summary>
    /// 返回某个数据Index的item的position
    /// </summary>
    public Vector3 GetItemContentPos(int dataIndex)
    {
        Vector3 pos = Vector3.zero;
        YScrollerCellView cell = null;
        for (int i = 0; i < _allCells.Count; i++)
        {
            if (_allCells[i].DataIndex == dataIndex)
            {
                cell = _allCells[i];
                break;
            }
        }

        if (cell != null)
        {
            RectTransform rectTrans = cell.GetComponent<RectTransform>();
            float xScale = cell.transform.lossyScale.x;
            float yScale = cell.transform.lossyScale.y;

            // Moves from the pivot to the rect centre. For example, with pivot (0,1), size 200x100
            // and scale 1, the offset is (+100, -50).
            pos = cell.transform.position + new Vector3((0.5f - rectTrans.pivot.x) * rectTrans.sizeDelta.x * xScale,
                (0.5f - rectTrans.pivot.y) * rectTrans.sizeDelta.y * yScale, 0);
        }

        return pos;
    }

    /// <summary>
    /// 滑动至制定index的item
    /// </summary>
    public void JumpToPos(int index, float time, float offset = 0)
    {
        // Before positions exist, the index is only stored. Afterwards it is clamped into [0,
        // count-1].
        if (_cellPosList != null)
        {
            if (_cellPosList == null || _cellPosList.Length == 0)
            {
                return;
            }

            if (index < 0)
            {
                index = 0;
            }
            else if (index >= _cellPosList.Length)
            {
                index = _cellPosList.Length - 1;
            }

            float pos = 0;
            if (_direction == EScrollDirection.Vertical)
            {
                // Example: cell y -500, padding.top 20, view height 800 and offset 0 give
                // -(-500+20-400) = 880.
                pos = -(_cellPosList[index].y + _padding.top - _scrollRectTransform.sizeDelta.y / 2 + offset);
                _container.DOLocalMoveY(pos, time).SetEase(Ease.Linear).OnComplete(_RefreshShowIndex);
            }
            else
            {
                // Example: cell x 320, padding.left 20, view width 600 and offset 0 give
                // -(320-20+300) = -600.
                pos = -(_cellPosList[index].x - _padding.left + _scrollRectTransform.sizeDelta.x / 2 + offset);
                _container.DOLocalMoveX(pos, time).SetEase(Ease.Linear).OnComplete(_RefreshShowIndex);
            }
        }
        else
        {
            _initPosIndex = index;
        }
    }

    /// <summary>
    /// Resetting _isInited makes the next SetData take the first-time path again. The recycle and
    /// scroll-change callbacks stay assigned. The prefab survives because it is not in _allCells.
    /// </summary>
    public void Release()
    {
        _container.DOKill();
        _isInited = false;
        _needRefresh = false;
        _needRefreshCellContent = false;
        _setCellView = null;
        _dataCount = 0;
        _startIndex = 0;
        _endIndex = 0;
        _activeStartIndex = -1;
        _activeEndIndex = -1;
        _cellPosList = null;
        _recycleList = null;
        _activeList = null;
        _initPosIndex = -1;

        if (_allCells != null && _allCells.Count > 0)
        {
            for (int i = 0; i < _allCells.Count; i++)
            {
                UnityEngine.Object.Destroy(_allCells[i].gameObject);
            }
            _allCells = null;
        }
    }

    /// <summary>
    /// 滚动区域改变的回调
    /// </summary>
    private void _OnScrollerValueChange(Vector2 value)
    {
        if (!_isInited)
        {
            return;
        }

        _GetStartAndEndIndex(value);
        if (_dataCount != 0)
        {
            // A refresh is requested only when the range moved. When the active range already
            // covers all the data, it is skipped: with 10 items showing 0..9, 9-0+1 is not less
            // than 10.
            if (_startIndex != _activeStartIndex || _endIndex != _activeEndIndex)
            {
                if (_activeStartIndex == -1 || (_activeEndIndex - _activeStartIndex + 1 < _dataCount))
                {
                    _needRefresh = true;
                }
            }
        }

        if (_onScrollValueChange != null)
        {
            _onScrollValueChange(value);
        }
    }    

    private void OnEnable()
    {
        // OnEnable runs after Awake, so _scrollRect is already assigned here.
        _scrollRect.onValueChanged.AddListener(_OnScrollerValueChange);
    }

    private void OnDisable()
    {
        _scrollRect.onValueChanged.RemoveListener(_OnScrollerValueChange);
    }

    /// <summary>
    /// 创建或弹出各个节点，包括Mask、Container、ReuseQueue
    /// </summary>
    private void _PrepareBaseComponents()
    {
        // Runs at most once. A _scrollRect that is already set also means the hierarchy was built
        // before.
        if (_isPrepared)
        {
            return;
        }
        _isPrepared = true;
        if (_scrollRect != null)
        {
            return;
        }

        _scrollRect = GetComponent<ScrollRect>();
        _scrollRectTransform = GetComponent<RectTransform>();

        // 延长高度
        float width = _scrollRectTransform.sizeDelta.x;
        float height = _scrollRectTransform.sizeDelta.y;
        if (_adaptScreenWidth)
        {
            // Example: a 2400x1080 screen gives 1280*1080/(720*2400) = 0.8, and 2400/1080 is about
            // 2.22, which is above 1.78, so the branch applies. The divisor (1-(1-scaleRatio))
            // equals scaleRatio, so the width is divided by 0.8 while the local scale is
            // multiplied by 0.8. The on-screen width stays the same, and more cells fit across it.
            float scaleRatio = 1280f * Screen.height / (720f * Screen.width);
            float standardRatio = 1280f / 720f;
            float curRatio = Screen.width * 1f / (Screen.height * 1f);
            if (UnityEngine.Mathf.Abs(curRatio - standardRatio) > 0.0001 && curRatio > standardRatio)
            {
                _scrollRectTransform.localScale *= scaleRatio;
                width /= (1 - (1 - scaleRatio));
                _padding.left = (int)(_padding.left / (1 - (1 - scaleRatio)));
                _padding.right = (int)(_padding.right / (1 - (1 - scaleRatio)));
            }
        }
        else if (_adaptScreenHeight)
        {
            float scaleRatio = 1280f * Screen.height / (720f * Screen.width);
            // The height is reset from the screen ratio even on 16:9 screens; there scaleRatio is
            // 1, so the height becomes 720 plus anchoredPosition.y.
            height = 720f * scaleRatio + _scrollRectTransform.anchoredPosition.y;
            float standardRatio = 1280f / 720f;
            float curRatio = Screen.width * 1f / (Screen.height * 1f);
            if (UnityEngine.Mathf.Abs(curRatio - standardRatio) > 0.0001 && curRatio > standardRatio)
            {
                _scrollRectTransform.localScale *= scaleRatio;
                height /= (1 - (1 - scaleRatio));
                _padding.top = (int)(_padding.top / (1 - (1 - scaleRatio)));
                _padding.bottom = (int)(_padding.bottom / (1 - (1 - scaleRatio)));
            }
        }
        _scrollRectTransform.sizeDelta = new Vector2(width, height);

        if (_scrollRect.content != null)
        {
            // The existing content is replaced, so any children placed under it in the editor are
            // lost.
            DestroyImmediate(_scrollRect.content.gameObject);
        }
            
        // 创建Container
        GameObject containerGO = new GameObject("Container", typeof(RectTransform), typeof(Empty4Raycast));
        _container = containerGO.GetComponent<RectTransform>();
        _container.transform.SetParent(_scrollRect.transform);
        _container.transform.localScale = Vector3.one;
        _scrollRect.content = _container;
        // Vertical: anchored at the top across the full width, with the pivot at the top, so
        // sizeDelta.y grows downward. Horizontal: anchored at the left across the full height,
        // with the pivot at the left, so sizeDelta.x grows rightward.
        if (_direction == EScrollDirection.Vertical)
        {
            _scrollRect.vertical = true;
            _scrollRect.horizontal = false;
            _container.anchorMin = new Vector2(0.0f, 1.0f);
            _container.anchorMax = Vector2.one;
            _container.pivot = new Vector2(0.5f, 1.0f);
        }
        else
        {
            _scrollRect.vertical = false;
            _scrollRect.horizontal = true;
            _container.anchorMax = new Vector2(0.0f, 1.0f);
            _container.anchorMin = Vector2.zero;
            _container.pivot = new Vector2(0.0f, 0.5f);
        }            
        _container.offsetMax = Vector2.zero;
        _container.offsetMin = Vector2.zero;
            
        // 创建回收池，用于暂时存放弹出的Cell
        GameObject recyclePoolGO = new GameObject("RecyclePool", typeof(RectTransform));
        recyclePoolGO.transform.SetParent(_scrollRect.transform, false);
        // An inactive pool hides parked cells without touching their own active flags. The prefab
        // is activated so that its copies start active.
        recyclePoolGO.gameObject.SetActive(false);
        _recyclePool = recyclePoolGO.GetComponent<RectTransform>();
        _cellViewPrefab.transform.SetParent(_recyclePool, false);
        _cellViewPrefab.gameObject.SetActive(true);

        // 创建Mask框，使不可见区域的节点不显示
        GameObject maskGO = new GameObject("Mask", typeof(RectMask2D));
        RectTransform maskTransform = maskGO.GetComponent<RectTransform>();
        maskTransform.SetParent(_scrollRect.transform, false);
        maskTransform.anchorMax = Vector2.one;
        maskTransform.anchorMin = Vector2.zero;
        maskTransform.offsetMax = Vector2.zero;
        maskTransform.offsetMin = Vector2.zero;
        // The container is moved under the mask after its anchors are set; passing false keeps its
        // local layout values.
        _container.SetParent(maskTransform, false);
    }

    /// <summary>
    /// 刷新可见区域结点
    /// </summary>
    private void _RefreshActive()
    {
        if (!_isInited)
        {
            return;
        }

        // Three phases follow. First, active cells outside [_startIndex,_endIndex], or past
        // _dataCount, are recycled. Second, they are dropped from _activeList. Third, indices in
        // the new range that were outside the old active range are shown. Example: active 0..5 and
        // a new range of 3..8 recycle 0 to 2 and show 6 to 8.
        _needRefresh = false;

        // 回收屏幕外的Cell
        for (int i = 0; i < _activeList.Count; i++)
        {
            int dataIndex = _allCells[_activeList[i]].DataIndex;
            // The check against _dataCount removes cells left over from a larger earlier data set.
            if (dataIndex < _startIndex || dataIndex > _endIndex || dataIndex >= _dataCount)
            {
                _RecycleCellView(_allCells[_activeList[i]]);
            }
        }                   

        // 清除可回收Cell的活动标识
        for (int i = 0; i < _recycleList.Count; i++)
        {
            // Removal happens after the first loop, because removing inside it would shift entries
            // and skip cells. Old pool slots that are not active fail Contains.
            if (_activeList.Contains(_recycleList[i]))
            {
                _activeList.Remove(_recycleList[i]);
            }
        }

        // 显示新的Cell
        int count = _endIndex - _startIndex + 1;

        for (int i = 0; i < count; i++)
        {
            int itemIndex = _startIndex + i;
            if (itemIndex < _activeStartIndex || itemIndex > _activeEndIndex)
            {
                if (itemIndex < _dataCount)
                {
                    _ShowCellView(itemIndex);
                }
            }
        }

        SetSiblingIndexOfAllActiveItems();

        // This assumes the active cells form one contiguous run that starts at _startIndex.
        _activeStartIndex = _activeList.Count == 0 ? -1 : _startIndex;
        _activeEndIndex = _activeList.Count == 0 ? -1 : _activeStartIndex + _activeList.Count - 1;
    }

    private void _Init(Vector2[] customCellSizeArray = null)
    {
        // Without a prefab, _isInited stays false and _cellPosList stays unset, so JumpToPos only
        // stores its index.
        if (_cellViewPrefab == null)
        {
            return;
        }

        if (_allCells == null)
        {
            _allCells = new List<YScrollerCellView>();
        }

        if (_recycleList == null)
        {
            _recycleList = new List<int>();
        }

        if (_activeList == null)
        {
            _activeList = new List<int>();
        }

        if (customCellSizeArray == null)
        {
            // Reading RectTransform also forces the prefab's anchors and pivot to the top left.
            Vector2 cellSize = _cellViewPrefab.RectTransform.sizeDelta;
            _cellSizeArray = new Vector2[_dataCount];
            for (int i = 0; i < _dataCount; i++)
            {
                _cellSizeArray[i] = cellSize;
            }
        }
        else
        {
            _cellSizeArray = customCellSizeArray;
        }

        _InitColAndRow();
        _isInited = true;
    }

    /// <summary>
    /// 初始化时固定每行每列的格子数，计算所有cell在content中的位置
    /// </summary>
    private void _InitColAndRow()
    {
        Vector2 scrollViewSize = _scrollRectTransform.sizeDelta;
        if (_direction == EScrollDirection.Vertical)
        {
            _colCount = 0;
            int index = 0;
            float tmpWidth = _cellSizeArray == null || _cellSizeArray.Length == 0 ? 
                _padding.left + _cellViewPrefab.RectTransform.sizeDelta.x : _padding.left + _cellSizeArray[0].x;
            // Counts the columns that fit. Example: a view width of 720, padding of 20 and 20, a
            // cell width of 200 and spacing of 10 give 240, 450 and 660, which fit, and 870, which
            // doesn't, so there are 3 columns.
            while (tmpWidth + _padding.right <= scrollViewSize.x)
            {
                _colCount++;
                index++;

                if (_cellSizeArray == null || index >= _cellSizeArray.Length)
                {
                    tmpWidth = tmpWidth + _spacing.x + _cellViewPrefab.RectTransform.sizeDelta.x;
                }
                else
                {
                    tmpWidth = tmpWidth + _spacing.x + _cellSizeArray[index].x;
                }
            }
            if (_colCount == 0)
            {
                _colCount = 1;
            }
            // Ceiling division: 10 items in 3 columns make 4 rows.
            _rowCount = (_dataCount % _colCount) == 0 ? (_dataCount / _colCount) : (_dataCount / _colCount + 1);

            float x = 0;
            float y = 0;
            float tmpHeight = 0;
            float[] colWidths = new float[_colCount];
            _cellPosList = new Vector2[_dataCount];
            index = 0;
            y = _padding.top;
            for (int i = 0; i < _rowCount; i++)
            {
                if (index >= _dataCount)
                {
                    break;
                }
                x = _padding.left;
                // Each row takes the height of its first cell, and every column keeps the widths
                // of row 0. Cells fill left to right, then move to the next row.
                tmpHeight = _cellSizeArray[index].y;
                for (int j = 0; j < _colCount; j++, index++)
                {
                    if (index >= _dataCount)
                    {
                        break;
                    }
                    if (i == 0)
                    {
                        colWidths[j] = _cellSizeArray[index].x;
                    }
                    else
                    {
                        _cellSizeArray[index].x = colWidths[j];
                    }
                    _cellSizeArray[index].y = tmpHeight;
                    _cellPosList[index] = new Vector2(x, -y);
                    x += _cellSizeArray[index].x + _spacing.x;
                }
                y += tmpHeight + _spacing.y;
            }

            // Example: 4 rows of 100, a spacing of 10 and a top and bottom padding of 20 give y =
            // 20 + 4*110 = 460, so the height is 460 - 10 + 20 = 470.
            _container.sizeDelta = new Vector2(_container.sizeDelta.x, y - _spacing.y + _padding.bottom);
        }
        else
        {
            _rowCount = 0;
            int index = 0;
            // 计算行数
            float tmpHeight = _cellSizeArray == null || _cellSizeArray.Length == 0 ?
                _padding.top + _cellViewPrefab.RectTransform.sizeDelta.y : _padding.top + _cellSizeArray[0].y;
            // The mirror of the vertical count: rows are fitted into the view height, and the
            // column count is the ceiling of _dataCount divided by the rows.
            while (tmpHeight + _padding.bottom <= scrollViewSize.y)
            {
                _rowCount++;
                index++;

                if (_cellSizeArray == null || index >= _cellSizeArray.Length)
                {
                    tmpHeight = tmpHeight + _spacing.y + _cellViewPrefab.RectTransform.sizeDelta.y;
                }
                else
                {
                    tmpHeight = tmpHeight + _spacing.y + _cellSizeArray[index].y;
                }
            }
            if (_rowCount == 0)
            {
                _rowCount = 1;
            }
            _colCount = (_dataCount % _rowCount) == 0 ? (_dataCount / _rowCount) : (_dataCount / _rowCount + 1);

            float x = 0;
            float y = 0;
            float tmpWidth = 0;
            float[] colHeights = new float[_rowCount];
            _cellPosList = new Vector2[_dataCount];
            index = 0;
            x = _padding.left;
            for (int i = 0; i < _colCount; i++)
            {
                if (index >= _dataCount)
                {
                    break;
                }
                y = _padding.top;
                // Cells fill top to bottom, then move to the next column. Each column takes the
                // width of its first cell, and each row keeps the heights of column 0.
                tmpWidth = _cellSizeArray[index].x;
                for (int j = 0; j < _rowCount; j++, index++)
                {
                    if (index >= _dataCount)
                    {
                        break;
                    }
                    if (i == 0)
                    {
                        colHeights[j] = _cellSizeArray[index].y;
                    }
                    else
                    {
                        _cellSizeArray[index].y = colHeights[j];
                    }
                    _cellSizeArray[index].x = tmpWidth;
                    _cellPosList[index] = new Vector2(x, -y);
                    y += _cellSizeArray[index].y + _spacing.y;
                }
                x += tmpWidth + _spacing.x;
            }
            _container.sizeDelta = new Vector2(x - _spacing.x + _padding.right, _container.sizeDelta.y);
        }      
    }

    private void _ShowCellView(int dataIndex)
    {
        YScrollerCellView cellView = null;
        if (_recycleList.Count > 0)
        {
            // The oldest pooled slot is reused first. A new instance takes the next slot number,
            // which is the current _allCells.Count.
            cellView = _allCells[_recycleList[0]];
            _recycleList.RemoveAt(0);
        }            
        else
        {
            cellView = Instantiate(_cellViewPrefab);
            cellView.CellIndex = _allCells.Count;
            _allCells.Add(cellView);
        }

        // Passing false keeps the local values, so the precomputed anchored position holds under
        // the container.
        cellView.transform.SetParent(_container, false);
        cellView.RectTransform.anchoredPosition = _cellPosList[dataIndex];
        cellView.DataIndex = dataIndex;
        cellView.name = dataIndex.ToString();

        _activeList.Add(cellView.CellIndex);

        if (_setCellView != null)
        {
            _setCellView(cellView, dataIndex);
        }
    }

    private void _RecycleCellView(YScrollerCellView cell)
    {
        // This doesn't touch _activeList; _RefreshActive removes the slot afterwards.
        _recycleList.Add(cell.CellIndex);
        cell.transform.SetParent(_recyclePool, false);
        if (_onCellRecycle != null)
        {
            _onCellRecycle.Invoke(cell);
        }

        // -1 marks a pooled cell, and it can't match any real data index.
        cell.DataIndex = -1;
    }

    /// <summary>
    /// 根据ScrollRect滑动位置，转换为content位置，计算当位前界面显示的CellView范围
    /// </summary>
    private void _GetStartAndEndIndex(Vector2 scrollValue)
    {
        float totalDis = 0;
        float start = 0;
        float end = 0;
        if (_direction == EScrollDirection.Vertical)
        {
            // Example: a container of 2000, a view of 800 and a normalized y of 0.5 (1 is the top)
            // give a start of 600 and an end of 1400. These become -600 and -1400 to compare
            // against negative cell y values. Start is the first cell whose bottom edge is at or
            // below -600. End is the last cell whose top edge is at or above -1400. With no match,
            // the previous index stays.
            totalDis = _container.sizeDelta.y - _scrollRectTransform.sizeDelta.y;
            start = (1 - scrollValue.y) * totalDis - _showOffset.y;
            end = start + _scrollRectTransform.sizeDelta.y + 2 * _showOffset.y;

            start = -start;
            end = -end;
            for (int i = 0; i < _cellPosList.Length; i++)
            {
                if (_cellPosList[i].y - _cellSizeArray[i].y <= start)
                {
                    _startIndex = i;
                    if (_cellPosList != null)
                    {
                        _startIndex = Mathf.Clamp(_startIndex, 0, _cellPosList.Length - 1);
                    }
                    break;
                }
            }
            for (int i = _cellPosList.Length - 1; i >= 0; i--)
            {
                if (_cellPosList[i].y >= end)
                {
                    _endIndex = i;
                    if (_cellPosList != null)
                    {
                        _endIndex = Mathf.Clamp(_endIndex, 0, _cellPosList.Length - 1);
                    }
                    break;
                }
            }
        }
        else
        {
            totalDis = _container.sizeDelta.x - _scrollRectTransform.sizeDelta.x;
            // A normalized x of 0 is the left end. Start is the first cell whose right edge
            // reaches start, and end is the last cell whose left edge is at or before end.
            start = scrollValue.x * totalDis - _showOffset.x;
            end = start + _scrollRectTransform.sizeDelta.x + 2 * _showOffset.x;
            for (int i = 0; i < _cellPosList.Length; i++)
            {
                if (_cellPosList[i].x + _cellSizeArray[i].x >= start)
                {
                    _startIndex = i;
                    break;
                }
            }
            for (int i = _cellPosList.Length - 1; i >= 0; i--)
            {
                if (_cellPosList[i].x <= end)
                {
                    _endIndex = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Each active cell is refilled with the data index it currently shows; without a show
    /// callback, the cell's own RefreshContent runs instead.
    /// </summary>
    private void _RefreshCellContent()
    {
        _needRefreshCellContent = false;
        for (int i = 0; i < _activeList.Count; i++)
        {
            int cellIndex = _activeList[i];
            if (_setCellView != null)
            {
                _setCellView(_allCells[cellIndex], _allCells[cellIndex].DataIndex);
            }
            else
            {
                _allCells[cellIndex].RefreshContent();
            }
        }
    }
    
    /// <summary>
    /// Refreshes right away from the container's current local position, rather than waiting for
    /// the next Update.
    /// </summary>
    private void _RefreshShowIndex()
    {
        float pos = 0;
        if (_direction == EScrollDirection.Vertical)
        {
            pos = _container.localPosition.y;
        }
        else
        {
            pos = _container.localPosition.x;
        }
        _GetStartAndEndIndexByPos(pos);
        _RefreshActive();
    }

    private void _GetStartAndEndIndexByPos(float pos)
    {
        float start = 0;
        float end = 0;
        if (_direction == EScrollDirection.Vertical)
        {
            // This continues the JumpToPos example: pos 880 and a view height of 800 give a start
            // of 480 and an end of 1280, which are negated to -480 and -1280.
            start = pos - _scrollRectTransform.sizeDelta.y / 2 - _showOffset.y;
            end = start + _scrollRectTransform.sizeDelta.y + 2 * _showOffset.y;

            start = -start;
            end = -end;
            for (int i = 0; i < _cellPosList.Length; i++)
            {
                if (_cellPosList[i].y - _cellSizeArray[i].y <= start)
                {
                    _startIndex = i;
                    if (_cellPosList != null)
                    {
                        _startIndex = Mathf.Clamp(_startIndex, 0, _cellPosList.Length - 1);
                    }
                    break;
                }
            }
            for (int i = _cellPosList.Length - 1; i >= 0; i--)
            {
                if (_cellPosList[i].y >= end)
                {
                    _endIndex = i;
                    if (_cellPosList != null)
                    {
                        _endIndex = Mathf.Clamp(_endIndex, 0, _cellPosList.Length - 1);
                    }
                    break;
                }
            }
        }
        else
        {
            // This continues the horizontal example: pos -600 and a view width of 600 give start =
            // -(-600+300) = 300 and end = 900.
            start = -(pos + _scrollRectTransform.sizeDelta.x / 2) - _showOffset.x;
            end = start + _scrollRectTransform.sizeDelta.x + 2 * _showOffset.x;
            for (int i = 0; i < _cellPosList.Length; i++)
            {
                if (_cellPosList[i].x + _cellSizeArray[i].x >= start)
                {
                    _startIndex = i;
                    break;
                }
            }
            for (int i = _cellPosList.Length - 1; i >= 0; i--)
            {
                if (_cellPosList[i].x <= end)
                {
                    _endIndex = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// 调整所有可见item的层级，使序号大的item显示在上层
    /// </summary>
    private void SetSiblingIndexOfAllActiveItems()
    {
        // A bubble sort over the active cells. When a higher data index sits below a lower one in
        // sibling order, their sibling indices are swapped, so later items draw on top.
        // _activeList also ends up in data order. The cost is quadratic in the number of active
        // cells.
        for (int i = 0; i < _activeList.Count - 1; i++)
        {
            for (int j = 0; j < _activeList.Count - 1 - i; j++)
            {
                YScrollerCellView upCell = _allCells[_activeList[j]];
                YScrollerCellView downCell = _allCells[_activeList[j + 1]];
                int upSiblingIndex = upCell.transform.GetSiblingIndex();
                int downSiblingIndex = downCell.transform.GetSiblingIndex();
                int upDataIndex = upCell.DataIndex;
                int downDataIndex = downCell.DataIndex;
                if (upDataIndex > downDataIndex && upSiblingIndex < downSiblingIndex)
                {
                    upCell.transform.SetSiblingIndex(downSiblingIndex);
                    downCell.transform.SetSiblingIndex(upSiblingIndex);
                    int tempCellIndex = _activeList[j];
                    _activeList[j] = _activeList[j + 1];
                    _activeList[j+1] = tempCellIndex;
                }
            }
        }
    }
}

/// <summary>
/// CellIndex is the cell's fixed slot in the owning scroller's _allCells. DataIndex is the item
/// shown, or -1 while the cell is pooled. Both are excluded from Unity serialization and are set by
/// the scroller.
/// </summary>
public class YScrollerCellView : MonoBehaviour
{
    [NonSerialized]
    public int CellIndex;
    [NonSerialized]
    public int DataIndex;

    private RectTransform _rectTransform;
    public RectTransform RectTransform
    {
        get
        {
            // The first access caches the component and forces its anchors and pivot to the top
            // left, which the stored top-left positions depend on.
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
                _rectTransform.anchorMax = new Vector2(0, 1);
                _rectTransform.anchorMin = new Vector2(0, 1);
                _rectTransform.pivot = new Vector2(0, 1);
            }
            return _rectTransform;
        }
    }

    /// <summary>
    /// Called only when no show callback is set; subclasses override it to redraw.
    /// </summary>
    public virtual void RefreshContent()
    {
        
    }
}
