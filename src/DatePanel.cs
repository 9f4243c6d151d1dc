/*
 * Date picker with three scrolling text columns. Open stores the result callback, wires the
 * buttons and calls Init, which builds padded string lists, creates one text cell per entry and
 * scrolls each column to the start date. Each frame Update turns each column's offset into its
 * selected text through Changed. Listening then limits the days to the month's length, or to today
 * in the current month, and rebuilds the month and day cells. OK passes the selected strings to
 * the callback, and both buttons close the panel and destroy every cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 日期选择面板
/// </summary>
public class DatePanel : MonoBehaviour
{
    public delegate void DateResult(string year, string month, string day);

    public Button CancelBtn;
    public Button OkBtn;

    public GridLayoutGroup YearGrid;
    public GridLayoutGroup MonthGrid;
    public GridLayoutGroup DayGrid;
    public GameObject _textPatten;

    [Header("选中状态")]
    [SerializeField] private Color _inColor = new Color(0f, 0f, 0f, 1f);
    [SerializeField] private int _intSize = 36;
    [Header("未选中状态")]
    [SerializeField] private Color _outColor = new Color(1f, 1f, 1f, 1f);
    [SerializeField] private int _outSize = 30;

    /// <summary>
    /// Init always replaces EndYear with the current year. It lowers StartYear to eight years
    /// before that unless StartYear is already earlier.
    /// </summary>
    public int StartYear = 2001;
    public int EndYear = 2018;

    private List<string> _yearList;
    private List<string> _monthList;
    private List<string> _dayList;

    /// <summary>
    /// Row offsets recorded by Initance, i * 80 for row i, which Changed uses as selection
    /// boundaries.
    /// </summary>
    private List<int> _initYearLocal;
    private List<int> _initMonthLocal;
    private List<int> _initDayLocal;

    /// <summary>
    /// Last offsets seen by Changed, so a column that has not moved is not checked again.
    /// </summary>
    private int _currentYearY;
    private int _currentMonthY;
    private int _currentDayY;

    public string _year = "";
    public string _month = "";
    public string _day = "";

    private DateResult _dateResult;

    void Update()
    {
        // Nothing runs until Init has built the day offsets, that is before the first Open.
        if (_initDayLocal == null || _initDayLocal.Count == 0) { return; }
        _year = Changed(YearGrid, _initYearLocal, _yearList, _currentYearY, 0, _year);
        _month = Changed(MonthGrid, _initMonthLocal, _monthList, _currentMonthY, 1, _month);
        if (DayGrid != null)
        {
            _day = Changed(DayGrid, _initDayLocal, _dayList, _currentDayY, 2, _day);
        }
        Listening();
    }

    public void Open(DateResult result, string initBirth)
    {
        _dateResult = result;
        EventListener();
        Init(initBirth);
        gameObject.SetActive(true);
    }

    private void EventListener()
    {
        // Removing before adding keeps one listener per button when Open is called again.
        CancelBtn.onClick.RemoveListener(OnCancelClick);
        OkBtn.onClick.RemoveListener(OnOkClick);
        CancelBtn.onClick.AddListener(OnCancelClick);
        OkBtn.onClick.AddListener(OnOkClick);
    }
    /// <summary>
    /// 初始化
    /// </summary>
    private void Init(string initBirth)
    {
        //初始化值
        EndYear = System.DateTime.Now.Year;
        _initYearLocal = new List<int>();
        _initMonthLocal = new List<int>();
        _initDayLocal = new List<int>();
        EndYear = System.DateTime.Now.Year;
        if (StartYear >= EndYear)
            StartYear = EndYear - 8;
        _yearList = SetList(StartYear, EndYear + 1, _yearList);
        _monthList = SetList(1, 13, _monthList);
        _dayList = SetList(1, 32, _dayList);

        //从上次初始化开始时间直接进行初始化
        string[] birthArray = initBirth.Split(new char[] { '-' });
        //3人检查、容错处理
        if (birthArray.Length != 3)
        {
            // Input that '-' does not split into exactly three parts falls back to three years
            // before now with today's month and day.
            birthArray = new string[3];
            int month = System.DateTime.Now.Month;
            int day = System.DateTime.Now.Day;
            birthArray[0] = (EndYear - 3).ToString();
            birthArray[1] = month.ToString();
            birthArray[2] = day.ToString();
        }

        _year = birthArray[0];
        _month = birthArray[1];
        _day = birthArray[2];

        Initance(YearGrid, _yearList, _initYearLocal);
        Initance(MonthGrid, _monthList, _initMonthLocal);
        Initance(DayGrid, _dayList, _initDayLocal);
        // Each column is scrolled so index i sits at y = (i - 1) * 80; index 5 gives 320, and
        // index 0 is the blank padding entry. Parts must match entries exactly: "05" is not found
        // among "5", so that column is not scrolled.
        int yearIndex = _yearList.IndexOf(_year);//获取选中项下标
        if (yearIndex >= 0)
        {
            float xTemp = YearGrid.GetComponent<RectTransform>().anchoredPosition.x;
            float yTemp = ((yearIndex - 1) * 80);
            YearGrid.GetComponent<RectTransform>().anchoredPosition = new Vector2(xTemp, yTemp);//初始化滚动表
        }

        int monthIndex = _monthList.IndexOf(_month);
        if (monthIndex >= 0)
        {
            float xTemp = MonthGrid.GetComponent<RectTransform>().anchoredPosition.x;
            float yTemp = ((monthIndex - 1) * 80);
            MonthGrid.GetComponent<RectTransform>().anchoredPosition = new Vector2(xTemp, yTemp);
        }

        int dayIndex = _dayList.IndexOf(_day);
        if (dayIndex >= 0)
        {
            float xTemp = DayGrid.GetComponent<RectTransform>().anchoredPosition.x;
            float yTemp = ((dayIndex - 1) * 80);
            DayGrid.GetComponent<RectTransform>().anchoredPosition = new Vector2(xTemp, yTemp);
        }
    }

    /// <summary>
    /// 关闭
    /// </summary>
    private void Close()
    {
        gameObject.SetActive(false);
        // Cells are destroyed here and created again by the next Open.
        ClearItemsOfGrid(YearGrid);
        ClearItemsOfGrid(MonthGrid);
        ClearItemsOfGrid(DayGrid);
    }

    private void OnCancelClick()
    {
        Close();
    }

    private void OnOkClick()
    {
        if (_dateResult != null)
        {
            _dateResult(_year, _month, _day);
        }

        Close();
    }

    /// <summary>
    /// 监听月、年的改变从而改变日的显示数量
    /// </summary>
    private void Listening()
    {
        // Skipped until year and month have values, and skipped when there is no day column.
        if (_year == "" || _month == "" || DayGrid == null)
        { return; }
        int monthTemp = int.Parse(_month);
        int yearTemp = int.Parse(_year);

        // SetList's end is exclusive. Months 1, 3, 5, 7, 8, 10 and 12 get 31 days and 4, 6, 9 and
        // 11 get 30. February gets 29 in leap years and 28 otherwise: 2000 is leap (divisible by
        // 400), while 1900 is not (divisible by 100 but not by 400).
        if ((monthTemp < 8 && monthTemp % 2 != 0) || (monthTemp > 7 && monthTemp % 2 == 0))
        {//31天 1-7 单数 8-12 双数
            _dayList = SetList(1, 32, _dayList);
        }
        else if ((monthTemp > 2 && monthTemp < 8 && monthTemp % 2 == 0) || (monthTemp > 8 && monthTemp % 2 != 0))
        {//30天 3-7 双数 9-13 单数
            _dayList = SetList(1, 31, _dayList);
        }
        else if (yearTemp % 400 == 0 || (yearTemp % 4 == 0 && yearTemp % 100 != 0))
        {//29天 闰年2月
            _dayList = SetList(1, 30, _dayList);
        }
        else
        {//28 天 平年2月
            _dayList = SetList(1, 29, _dayList);
        }

        //根据当前日期设置
        int yearSystem = System.DateTime.Now.Year;
        int monthSystem = System.DateTime.Now.Month;
        // In the current year, a month at or after today's month limits the months to the current
        // month and the days to today, replacing the month-length list. For example, current month
        // 6 and day 15 with month 6 selected gives months 1 to 6 and days 1 to 15.
        if (yearSystem == yearTemp && monthSystem <= monthTemp)
        {
            _monthList = SetList(1, monthSystem + 1, _monthList);
            int daySystem = System.DateTime.Now.Day;
            _dayList = SetList(1, daySystem + 1, _dayList);
        }
        else
        {
            _monthList = SetList(1, 13, _monthList);
        }

        // Runs on every Update after the guard, so month and day cells are rebuilt each frame.
        // Initance highlights the entries equal to _month and _day.
        ClearItemsOfGrid(DayGrid);
        Initance(DayGrid, _dayList, _initDayLocal);

        ClearItemsOfGrid(MonthGrid);
        Initance(MonthGrid, _monthList, _initMonthLocal);
    }

    /// <summary>
    /// 加载改变itme数量和连动
    /// </summary>
    /// <param name="Grid"></param>
    /// <param name="initLocal"></param>
    /// <param name="textList"></param>
    /// <param name="current"></param>
    /// <param name="type"></param>
    /// <param name="text"></param>
    /// <returns></returns>
    private string Changed(GridLayoutGroup Grid, List<int> initLocal, List<string> textList, int current, int type, string text)
    {
        // The offset is the grid's local y minus 100. Row i is chosen when the offset lies
        // strictly between initLocal[i-1] - 40 and initLocal[i] - 40, that is within half an 80
        // row: offset 100 lies between 40 and 120 and selects textList[2]. An offset exactly on a
        // boundary keeps the previous text.
        int currentLocal = (int)(Grid.GetComponent<RectTransform>().localPosition.y - 100);
        if (!currentLocal.Equals(current))
        {
            for (int i = 1; i < textList.Count - 1; i++)
            {
                if (currentLocal > (initLocal[i - 1] - 40) && currentLocal < (initLocal[i] - 40))
                {
                    text = textList[i];
                }
            }
            // Only the year column recolours cells here, moving the selected colour and size from
            // the old year to the new one. Month and day highlights come from the rebuild in
            // Listening.
            if (type == 0)
            {
                if (!text.Equals(_year))
                {
                    int oldYearIndex = _yearList.IndexOf(_year);
                    if (oldYearIndex >= 0)
                    {
                        Text textTemp = YearGrid.transform.GetChild(oldYearIndex).GetComponent<Text>();
                        textTemp.color = _outColor;
                        textTemp.fontSize = _outSize;
                    }
                    Text textTempn = YearGrid.transform.GetChild(_yearList.IndexOf(text)).GetComponent<Text>();
                    textTempn.color = _inColor;
                    textTempn.fontSize = _intSize;
                }
                _currentYearY = currentLocal;
            }
            else if (type == 1)
            {
                _currentMonthY = currentLocal;
            }
            else
            {
                _currentDayY = currentLocal;
            }
        }
        return text;
    }
    /// <summary>
    /// 设置数组
    /// </summary>
    /// <param name="beginNum"></param>
    /// <param name="endNum"></param>
    /// <param name="list"></param>
    /// <returns></returns>
    private List<string> SetList(int beginNum, int endNum, List<string> list)
    {
        // Builds beginNum to endNum - 1 with a blank entry at each end: SetList(1, 13) gives "",
        // 1..12, "" (14 entries). An existing list is reused when its last number already equals
        // endNum - 1, and its first number is not compared.
        if (list != null && list.Count != 0 && int.Parse(list[list.Count - 2]) == endNum - 1)
        {
            return list;
        }
        list = new List<string>();
        // 首尾补""
        // 列表形式化
        list.Add("");
        for (int i = beginNum; i < endNum; i++)
        {
            list.Add(i.ToString());
        }
        list.Add("");
        return list;

    }

    /// <summary>
    /// 初始化渲染itme（列表）
    /// </summary>
    /// <param name="Grid"></param>
    /// <param name="datas"></param>
    /// <param name="local"></param>
    private void Initance(GridLayoutGroup Grid, List<string> datas, List<int> local)
    {
        //没有预制体爆炸
        if (_textPatten == null)
        {
            _textPatten.GetComponent<RectTransform>().SetParent(gameObject.GetComponent<RectTransform>());
            _textPatten.name = _textPatten.name.Replace("(Clone)", "");
            _textPatten.transform.localScale = Vector3.one;
            _textPatten.transform.localPosition = Vector3.zero;
            _textPatten.SetActive(false);
        }

        //修改Grid容器的高度，为排列itme做铺垫
        Rect gridRect = Grid.GetComponent<RectTransform>().rect;
        int addNumber = datas.Count;

        //不能整除的话给容器添加一个itme的高度
        if ((datas.Count % 1) != 0) { addNumber++; }

        // The height is (cell height + spacing) times the entry count, padding included.
        Grid.GetComponent<RectTransform>().sizeDelta = new Vector2(gridRect.width, (Grid.cellSize.y + Grid.spacing.y) * addNumber);

        //赋值起始选中状态
        string text;
        if (Grid == YearGrid)
            text = _year;
        else if (Grid == MonthGrid)
            text = _month;
        else
            text = _day;

        //生成itme
        for (int i = 0; i < datas.Count; i++)
        {
            // Each cell is a clone of _textPatten named by its index. The entry equal to the
            // current selection gets the selected colour and size.
            GameObject date = Instantiate(_textPatten) as GameObject;
            date.SetActive(true);
            date.name = i + "";
            date.AddComponent<LayoutElement>();
            date.transform.SetParent(Grid.transform);
            date.transform.localScale = Vector3.one;
            date.transform.localPosition = Vector3.zero;
            date.GetComponent<Text>().text = datas[i] + "";
            date.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            date.GetComponent<Text>().horizontalOverflow = HorizontalWrapMode.Overflow;
            date.GetComponent<Text>().fontStyle = FontStyle.Normal;

            //改变选中默认值的状态
            if (datas[i].Equals(text))
            {
                date.GetComponent<Text>().color = _inColor;
                date.GetComponent<Text>().fontSize = _intSize;
            }
            else
            {
                date.GetComponent<Text>().color = _outColor;
                date.GetComponent<Text>().fontSize = _outSize;
            }
            //记录位置
            int temp = (int)date.transform.localPosition.y + (i * 80);
            local.Add(temp);
        }
    }

    /// <summary>
    /// 清除所有容器中的item
    /// </summary>
    /// <param name="grid"></param>
    private void ClearItemsOfGrid(GridLayoutGroup grid)
    {
        if (grid.transform.childCount == 0)
        { return; }
        // Destroy waits until the end of the frame, so childCount does not shrink during the loop
        // and every child is removed. The children remain for the rest of this frame.
        for (int i = 0; i < grid.transform.childCount; i++)
        {
            Destroy(grid.transform.GetChild(i).gameObject);
        }
    }
}
