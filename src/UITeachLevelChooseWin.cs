/*
 * Shows a lesson's level picker: Show fills the header, reuses or creates the video and normal
 * level buttons, resizes the window to fit their rows, then starts a coroutine that checks each
 * shown video's URL in turn. Both kinds of button report clicks to OnItemClick. It accepts one
 * click at a time through _handleAble, records the choice in PlayerPrefs, and either enters the
 * level or, for paid levels, checks login and purchase state first. EnterGame applies the
 * remaining gates (level ready, daily play limit, video reachable) and opens the video screen or
 * the game loader. Each path that ends without opening either of them sets _handleAble back to
 * true; in the play-limit case this happens only once the tip is dismissed.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityEngine.Networking;

/// <summary>
/// 教学类关卡  中的  在线讲课  界面
/// </summary>
public class UITeachLevelChooseWin : MonoBehaviour
{
    [SerializeField]
    private RectTransform _winRect;
    [SerializeField]
    private Image _imgLesson;
    [SerializeField]
    private GameObject _defaultImgObj;
    [SerializeField]
    private Text _txtLessonName;
    [SerializeField]
    private Text _txtLessonDec;
    [SerializeField]
    private UITeachLevelItem _levelItemPrefab;
    [SerializeField]
    private UITeachVideoLevelItem _videoLevelItemPrefab;
    [SerializeField]
    private GridLayoutGroup _videoLevelContainer;         //显示视频的区域
    [SerializeField]
    private GameObject _lineObj;
    [SerializeField]
    private GridLayoutGroup _levelContainer;         //显示关卡的区域
    [SerializeField]
    private UIButton _btnClose;

    /// <summary>
    /// Fixed height of the header part; SetSize adds both grids' heights to it to get the window
    /// height.
    /// </summary>
    private const float WIN_TOP_HEIGHT = 256;           //窗口上半部分的高度
    /// <summary>
    /// Column counts of the normal and video grids; SetSize rounds the item count up to whole rows
    /// with them, and they are not read from the GridLayoutGroups themselves.
    /// </summary>
    private const int COUNT_ROW = 7;                    //每行7个
    private const int VIDEO_COUNT_ROW = 3;                    //每行3个

    /// <summary>
    /// Pooled buttons: the lists only grow, and items beyond the current lesson's count are hidden
    /// rather than destroyed.
    /// </summary>
    private List<UITeachVideoLevelItem> _videoLevelItems;
    private List<UITeachLevelItem> _levelItems;
    private LessonInfo _lessonInfo;
    /// <summary>
    /// Click gate: false while a selection is being processed or the window is hidden, so extra
    /// clicks are dropped until some path sets it true again.
    /// </summary>
    private bool _handleAble;
    /// <summary>
    /// The level picked in OnItemClick, kept for OnCheckPayDone, which arrives later as a callback
    /// and has no level argument.
    /// </summary>
    private LevelInfo _selectLevel;
    /// <summary>
    /// Running URL-check coroutine, or null once it has finished; held so Show and Hide can stop
    /// it.
    /// </summary>
    private Coroutine _checkVideoUrlCor;
    private void Awake()
    {
        _btnClose.SetClickCallback(OnBtnCloseClick);
    }

    private void OnDestroy()
    {
        _btnClose.RemoveClickCallback(OnBtnCloseClick);
    }

    /// <summary>
    /// 显示窗口
    /// </summary>
    public void Show(LessonInfo info, Sprite img)
    {
        _lessonInfo = info;
        SetImg(img);
        _txtLessonName.text = info.Data.Name;
        // Turns literal backslash-n sequences in the description data into real line breaks.
        _txtLessonDec.text = info.Data.Describe.Replace("\\n","\n");
        // The URL check started below walks only the video items these calls leave active.
        SetVideoLevels(info.VideoLevels);
        SetNormalLevels(info.Levels);
        SetSize();
        // Activating before StartCoroutine is required, because Unity cannot start a coroutine on
        // an inactive GameObject.
        gameObject.SetActive(true);
        _handleAble = true;

        // Stops a check still running from an earlier Show, so two checks do not update the same
        // items at once.
        if(_checkVideoUrlCor != null)
        {
            StopCoroutine(_checkVideoUrlCor);
        }
        _checkVideoUrlCor = StartCoroutine(IE_CheckVideoUrl());
    }

    /// <summary>
    /// 关闭窗口
    /// </summary>
    public void Hide(bool dealTV = true)
    {
        // Clicks are refused from here until the next Show.
        _handleAble = false;
        if(_checkVideoUrlCor != null)
        {
            StopCoroutine(_checkVideoUrlCor);
        }
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Checks the active video items one after another: yielding each item's own coroutine waits
    /// for its request to finish before the next one starts, so the URLs are probed in sequence,
    /// not in parallel.
    /// </summary>
    IEnumerator IE_CheckVideoUrl()
    {
        for (int i = 0; i < _videoLevelItems.Count; i++)
        {
            if (_videoLevelItems[i].gameObject.activeSelf)
            {
                yield return _videoLevelItems[i].IE_CheckVideoUrl();
            }
        }
        // Marks the check as finished so Show and Hide see no running coroutine.
        _checkVideoUrlCor = null;
    }

    /// <summary>
    /// 设置图片
    /// </summary>
    private void SetImg(Sprite img)
    {
        // A null sprite shows the placeholder object instead of an empty image.
        if (img != null)
        {
            _imgLesson.sprite = img;
            _imgLesson.gameObject.SetActive(true);
            _defaultImgObj.SetActive(false);
        }
        else
        {
            _imgLesson.gameObject.SetActive(false);
            _defaultImgObj.SetActive(true);
        }
    }

    /// <summary>
    /// 设置视频类型的关卡
    /// </summary>
    private void SetVideoLevels(LevelInfo[] infos)
    {
        // Created on the first Show; later calls reuse the existing items.
        if (_videoLevelItems == null)
        {
            _videoLevelItems = new List<UITeachVideoLevelItem>();
        }
        // Number of items still missing: 5 infos and 3 pooled items give 2 new instances, while 2
        // infos and 3 items give -1 and nothing is created. infos must not be null, since its
        // Length is read directly.
        int def = infos.Length - _videoLevelItems.Count;
        if (def > 0)
        {
            for (int i = 0; i < def; i++)
            {
                UITeachVideoLevelItem item = Instantiate(_videoLevelItemPrefab, _videoLevelContainer.transform);
                _videoLevelItems.Add(item);
            }
        }
        // Loops over the whole pool, not the infos, so leftovers from a longer earlier lesson are
        // hidden; with 2 infos and 3 items, item 2 is deactivated.
        for (int i = 0; i < _videoLevelItems.Count; i++)
        {
            if (i < infos.Length)
            {
                _videoLevelItems[i].SetData(infos[i], OnItemClick);
                _videoLevelItems[i].gameObject.SetActive(true);
            }
            else
            {
                _videoLevelItems[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 设置普通类型的关卡
    /// </summary>
    private void SetNormalLevels(LevelInfo[] infos)
    {
        if (_levelItems == null)
        {
            _levelItems = new List<UITeachLevelItem>();
        }
        // Same pooling as SetVideoLevels: only the shortfall is instantiated.
        int def = infos.Length - _levelItems.Count;
        if (def > 0)
        {
            for (int i = 0; i < def; i++)
            {
                UITeachLevelItem item = Instantiate(_levelItemPrefab, _levelContainer.transform);
                _levelItems.Add(item);
            }
        }
        // Item i shows infos[i], which matters because OnItemClick indexes _levelItems by
        // IndexInLesson.
        for (int i = 0; i < _levelItems.Count; i++)
        {
            if (i < infos.Length)
            {
                _levelItems[i].SetData(infos[i], OnItemClick);
                _levelItems[i].gameObject.SetActive(true);
            }
            else
            {
                _levelItems[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sizes both grids and the window to fit their rows; both grids take the window's current
    /// width.
    /// </summary>
    private void SetSize()
    {
        int def;
        int row;
        float videoHeight = 0;
        float normalHeight = 0;
        // Without video levels the video grid and the divider line are hidden and add zero height.
        if (_lessonInfo.VideoLevels != null && _lessonInfo.VideoLevels.Length > 0)
        {
            def = _lessonInfo.VideoLevels.Length;
            // Ceiling division: 8 videos at 3 per row give 8 % 3 = 2, so 8 / 3 + 1 = 3 rows.
            row = (def % VIDEO_COUNT_ROW == 0) ? (def / VIDEO_COUNT_ROW) : (def / VIDEO_COUNT_ROW + 1);
            // Rows of cells, one spacing between each pair of rows, plus top and bottom padding: 3
            // rows of 100 with spacing 20 and padding 10 and 10 give 300 + 40 + 20 = 360.
            videoHeight = _videoLevelContainer.cellSize.y * row + _videoLevelContainer.spacing.y * (row - 1) + _videoLevelContainer.padding.top + _videoLevelContainer.padding.bottom;
            _videoLevelContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(_winRect.sizeDelta.x, videoHeight);
            _videoLevelContainer.gameObject.SetActive(true);
            _lineObj.SetActive(true);
        }
        else
        {
            _videoLevelContainer.gameObject.SetActive(false);
            _lineObj.SetActive(false);
        }


        def = _lessonInfo.Levels.Length;
        // Same rounding at 7 per row: 15 levels give 15 % 7 = 1, so 2 + 1 = 3 rows; 14 levels give
        // exactly 2.
        row = (def % COUNT_ROW == 0) ? (def / COUNT_ROW) : (def / COUNT_ROW + 1);
        normalHeight = _levelContainer.cellSize.y * row + _levelContainer.spacing.y * (row -1) +_levelContainer.padding.top + _levelContainer.padding.bottom;
        _levelContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(_winRect.sizeDelta.x, normalHeight);
        // Window height is the fixed header plus both grid heights, for example 256 + 360 + 300 =
        // 916.
        _winRect.sizeDelta = new Vector2(_winRect.sizeDelta.x, WIN_TOP_HEIGHT + videoHeight + normalHeight);
    }

    private void OnBtnCloseClick()
    {
        Hide(true);
    }

    private void OnItemClick(LevelInfo info)
    {
        // Drops clicks while a previous selection is still being handled.
        if (!_handleAble)
        {
            return;
        }
        _handleAble = false;
        _selectLevel = info;
        if (info.Type == ELEVELTYPE.Normal)
        {
            // Moves the spinning highlight to the clicked button by comparing positions with
            // IndexInLesson, so a level's IndexInLesson is expected to equal its position in
            // Levels.
            for (int i = 0; i < _levelItems.Count; i++)
            {
                _levelItems[i].ShowOrHideCurObj(i == info.IndexInLesson);
            }
            // Per-user record of the last chosen level as "LessonID-Index";
            // UITeachLevelItem.SetData compares against this same string to restore the highlight.
            string key = "LastLevelIndex" + ProxyPlayer.Instance.CurrentUserInfo.Id;
            string curVal = _selectLevel.LessonID + "-" + _selectLevel.IndexInLesson;
            PlayerPrefs.SetString(key, curVal);

            _levelItems[info.IndexInLesson].HideMark();
        }
        // Stores the click time under the key each item reads back: the LevelID form for video
        // items, LessonID with a 1-based index for normal items. Items keep their mark hidden
        // while the mark's update time is earlier than this stored time.
        if (_selectLevel.Mark != null)
        {
            PlayerPrefs.SetString(_selectLevel.Type == ELEVELTYPE.Video ?"TeachLevelClick-video" + _selectLevel.LevelID: "TeachLevelClick" + _selectLevel.LessonID + "-" + (_selectLevel.IndexInLesson + 1), TimeUtility.GetTimeStamp(DateTime.Now));
        }
        // One Save covers both writes above.
        PlayerPrefs.Save();
        // Free levels skip the login and purchase checks.
        if (_selectLevel.IsFree)
        {
            EnterGame(_selectLevel);
        }
        else
        {
            if (!ProxyPlayer.Instance.IsLogin)
            {
                // Re-enables clicks, since this path ends in a dialog, not a level.
                _handleAble = true;
                UIIntent intent = new UIIntent(EUITYPE.UpgradeDialog);
                intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyTeach_Upgrade);
                intent.PutExtra("showType", 1);
                UIManager.Instance.OpenUI(intent);
            }
            else
            {
                // The purchase query is sent only once the loading screen has opened;
                // OnCheckPayDone closes it again.
                UIManager.Instance.OpenUI(EUITYPE.LoadingSimple,
                    (ui)=> 
                    {
                        ProxyPlayer.Instance.CheckSectionPayed(OnCheckPayDone);
                    });
            }
        }
    }

    //查询是否购买完成
    private void OnCheckPayDone(EERRORCODE code, ELESSONBUYSTATE buyState, bool neesShowExpireWin)
    {
        // Closes the loading screen first, so every outcome below starts without it.
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        // When the code is handled as a login problem, processing stops here.
        if (LoginManager.Instance.DealLoginException(code))
        {
            _handleAble = true;
            return;
        }
        // Only Yes goes on to EnterGame; every other state re-enables clicks and shows a dialog or
        // a toast.
        switch (buyState)
        {
            case ELESSONBUYSTATE.Yes:
                EnterGame(_selectLevel);
                break;
            case ELESSONBUYSTATE.Expire:
                _handleAble = true;
                // An expired purchase shows the expire variant (showType 2) only when the callback
                // asks for it; otherwise it shows the same upgrade dialog as No.
                if (neesShowExpireWin)
                {
                    UIIntent intent = new UIIntent(EUITYPE.UpgradeDialog);
                    intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyTeach_Expire);
                    intent.PutExtra("showType", 2);
                    UIManager.Instance.OpenUI(intent);
                }
                else
                {
                    UIIntent intent = new UIIntent(EUITYPE.UpgradeDialog);
                    intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyTeach_Upgrade);
                    intent.PutExtra("showType", 1);
                    UIManager.Instance.OpenUI(intent);
                }
                break;
            case ELESSONBUYSTATE.No:
                _handleAble = true;
                {
                    UIIntent intent = new UIIntent(EUITYPE.UpgradeDialog);
                    intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyTeach_Upgrade);
                    intent.PutExtra("showType", 1);
                    UIManager.Instance.OpenUI(intent);
                }
                break;
            // Any other state is reported with the no-network toast.
            default:
                _handleAble = true;
                CmdNetStageWarring.ShowNoneNetWorkToast();
                break;
        }
    }

    /// <summary>
    /// 进入关卡
    /// </summary>
    private void EnterGame(LevelInfo info)
    {
        // Unfinished normal levels stop here with a toast; video levels skip this check.
        if(info.Type == ELEVELTYPE.Normal && !info.IsAvailable)
        {
            CommonUtil.ShowToast("正在努力开发中~");
            _handleAble = true;
            return;
        }
        // Daily play limit: the tip window's OK and close buttons share one callback that
        // re-enables clicks and closes the tip.
        if (!GameRest.Instance.PlayTimesPermissions())
        {
            UIIntent intent = new UIIntent(EUITYPE.TipWindow);
            intent.PutExtra("tipWindowType", TipWindowType.Normal);
            intent.PutExtra("content", "你已经完成今天的学习了\n明天再来吧");
            Callback c = () => 
            {
                _handleAble = true;
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            };
            intent.PutExtra("btnOkName", "知道了");
            intent.PutExtra("btnOkCallback", c);
            intent.PutExtra("btnCloseCallback", c);
            UIManager.Instance.OpenUI(intent);
            return;
        }

        // Remembers the last entered lesson per user; it is written only after the availability
        // and play-limit checks pass.
        string key = "LastLessonID" + ProxyPlayer.Instance.CurrentUserInfo.Id;
        PlayerPrefs.SetString(key, info.LessonID);
        PlayerPrefs.Save();

        if (info.Type == ELEVELTYPE.Video)
        {
            // IsVideoAvailable stays false until this level's video button has passed its HEAD
            // request, so a video whose check has not finished yet is refused too.
            if (!CmdNetStageWarring.CheckNetStage() || !info.IsVideoAvailable)
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                _handleAble = true;
                return;
            }

            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple,
                (ui) =>
                {
                    // Runs after the loading screen opens; this window is closed as the video
                    // screen opens.
                    UIIntent intent = new UIIntent(EUITYPE.LessonVideo);
                    intent.PutExtra("moduleID", info.ModuleID);
                    intent.PutExtra("lessonID", info.LessonID);
                    intent.PutExtra("levelID", info.LevelID);
                    intent.PutExtra("index", info.IndexInLesson);
                    intent.PutExtra("url", info.VideoData.Url);
                    UIManager.Instance.OpenUI(intent);
                    UIManager.Instance.CloseUI(EUITYPE.TeachLevelChoose);
                });
        }
        else
        {
            // Name and id for the loader come from the lesson; the rest of the game setup comes
            // from the chosen level.
            UIIntent intent = new UIIntent(EUITYPE.LoadingGame);
            intent.PutExtra("name", _lessonInfo.Data.Name);
            intent.PutExtra("id", _lessonInfo.Data.Id);
            // Deferred until the loading screen is done, so the rookie-guide flag is computed
            // then, not at click time.
            intent.LoadDoneCallback = (ui) =>
            {
                GameIntent gameIntent = new GameIntent();
                gameIntent.Type = EGAME_TYPE.Lesson;
                gameIntent.ModuleID = info.ModuleID;
                gameIntent.ID = info.LessonID;
                gameIntent.Index = info.IndexInLesson;
                gameIntent.NeedRookieGuide = ProxyGame.Instance.IsFirstEnter(EGAME_TYPE.Lesson, info.LevelID);
                gameIntent.GameID = info.GameData.Id;
                gameIntent.LevelIndex = info.IndexInGame;
                GameController.Instance.Begin(gameIntent);
            };
            UIManager.Instance.OpenUI(intent);
        }
    }
}
