/*
 * Draws one cell of the recycling lesson scroller, where the cell's Type decides which content
 * group shows: a lesson card, a free-level card, a module title, a coming-soon panel, a suggestion
 * panel or nothing. SetData stores the data and click callback and redraws. OnDisable clears both
 * and hides the title, card and coming-soon groups when the cell is recycled. Clicks report the
 * inherited DataIndex rather than the data itself. Lesson cards show a new or free mark until a
 * later click time is stored in PlayerPrefs, and a lock unless the lesson or the player grants
 * access.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UITeachScrollItem : YScrollerCellView
{
    [SerializeField]
    private GameObject _normalContent;
    [SerializeField]
    private GameObject[] _markObjs;
    [SerializeField]
    private Image _imgLesson;
    [SerializeField]
    private GameObject _defaultImgObj;
    [SerializeField]
    private GameObject _lockObj;
    [SerializeField]
    private GameObject _titleContent;
    [SerializeField]
    private Text _txtModuleName;
    [SerializeField]
    private GameObject _comingSoonContent;
    [SerializeField]
    private GameObject _suggestContent;
    [SerializeField]
    private UIButton _btn;
    private UITeachScrollItemData _data;
    /// <summary>
    /// Guards against registering the click handler twice or removing one that was never added.
    /// </summary>
    private bool _isAddListener;

    private Callback<int> _onclick;
    private void Awake()
    {
        if (!_isAddListener)
        {
            _btn.SetClickCallback(OnBtnClick);
            _isAddListener = true;
        }
    }
    private void OnDestroy()
    {
        if (_isAddListener)
        {
            _btn.RemoveClickCallback(OnBtnClick);
            _isAddListener = false;
        }
    }

    /// <summary>
    /// After this, _data is null, so RefreshContent needs a new SetData first, since it reads _data
    /// without a check.
    /// </summary>
    private void OnDisable()
    {
        _data = null;
        _onclick = null;

        _titleContent.SetActive(false);
        _normalContent.SetActive(false);
        _comingSoonContent.SetActive(false);
    }

    
    public void SetData(UITeachScrollItemData data, Callback<int> onClick)
    {
        _data = data;
        _onclick = onClick;
        RefreshContent();
    }

    /// <summary>
    /// Each case sets every content group and the button explicitly, so the result does not depend
    /// on what the cell showed before; a Type outside these cases leaves the cell as it was.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        // Only lesson, free-level and suggestion cells keep the button active; title, coming-soon
        // and empty cells cannot be clicked.
        switch (_data.Type)
        {
            case EUITEACHLEVELITEMTYPE.FreeLevel:
                _comingSoonContent.SetActive(false);
                _titleContent.SetActive(false);
                _suggestContent.SetActive(false);
                SetFreeLevelContent();
                _normalContent.SetActive(true);
                _btn.gameObject.SetActive(true);
                break;
            case EUITEACHLEVELITEMTYPE.Normal:
                _comingSoonContent.SetActive(false);
                _titleContent.SetActive(false);
                _suggestContent.SetActive(false);
                SetNormalContent();
                _normalContent.SetActive(true);
                _btn.gameObject.SetActive(true);
                break;
            case EUITEACHLEVELITEMTYPE.ModuleName:
                _comingSoonContent.SetActive(false);
                _normalContent.SetActive(false);
                _suggestContent.SetActive(false);
                _btn.gameObject.SetActive(false);
                // A title without module info falls back to a fixed generic heading.
                if (_data.TeachModuleInfo != null)
                {
                    _txtModuleName.text = _data.TeachModuleInfo.Data.Name;
                }
                else
                {
                    _txtModuleName.text = "一起来玩吧";
                }
                _titleContent.SetActive(true);
                break;
            case EUITEACHLEVELITEMTYPE.ComingSoon:
                _titleContent.SetActive(false);
                _normalContent.SetActive(false);
                _suggestContent.SetActive(false);
                _comingSoonContent.SetActive(true);
                _btn.gameObject.SetActive(false);
                break;
            case EUITEACHLEVELITEMTYPE.Empty:
                _titleContent.SetActive(false);
                _normalContent.SetActive(false);
                _comingSoonContent.SetActive(false);
                _suggestContent.SetActive(false);
                _btn.gameObject.SetActive(false);
                break;
            case EUITEACHLEVELITEMTYPE.Suggest:
                _titleContent.SetActive(false);
                _normalContent.SetActive(false);
                _comingSoonContent.SetActive(false);
                _suggestContent.SetActive(true);
                _btn.gameObject.SetActive(true);
                break;
        }
    }

    

    /// <summary>
    /// 设置正常游戏的显示
    /// </summary>
    private void SetNormalContent()
    {
        LessonInfo info = _data.LessonInfo;
        // All marks are cleared first so a recycled cell never keeps a mark from another lesson.
        for (int i = 0; i < _markObjs.Length; i++)
        {
            _markObjs[i].SetActive(false);
        }
        if (info.Mark != null)
        {
            bool show = true;
            // Per-lesson click-time key; the mark stays hidden when its update time is earlier
            // than that saved time.
            string key = "TeachLessonClick" + info.ID;
            if (PlayerPrefs.HasKey(key))
            {
                DateTime cachedTime = TimeUtility.GetDateTime(PlayerPrefs.GetString(key));
                if (DateTime.Compare(TimeUtility.GetDateTime(info.Mark.UpdateTimeStamp),cachedTime) < 0)
                {

                    show = false;
                }
            }
            if (show)
            {
                // Index 0 is the new mark and index 1 the free mark; other mark types show
                // nothing.
                switch (info.Mark.Type)
                {
                    case EICONTYPE.New:
                        _markObjs[0].SetActive(true);
                        break;
                    case EICONTYPE.Free:
                        _markObjs[1].SetActive(true);
                        break;
                }
            }

        }

        // A lesson containing any free level, lesson access or the experience period removes the
        // lock.
        bool unlocked = (info.ContainFreeLevel || ProxyPlayer.Instance.HasLessonAuthory || ProxyPlayer.Instance.CurrentUserInfo.GameInfo.IsInExperienceDate);

        _lockObj.SetActive(!unlocked);

        if (_data.ImgLesson != null)
        {
            _imgLesson.sprite = _data.ImgLesson;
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
    /// 设置免费关卡的显示
    /// </summary>
    private void SetFreeLevelContent()
    {
        // Free-level cells always show the free mark at index 1 and never a lock.
        for (int i = 0; i < _markObjs.Length; i++)
        {
            _markObjs[i].SetActive(false);
        }
        _markObjs[1].SetActive(true);

        _lockObj.SetActive(false);

        if (_data.ImgLesson != null)
        {
            _imgLesson.sprite = _data.ImgLesson;
            _imgLesson.gameObject.SetActive(true);
            _defaultImgObj.SetActive(false);
        }
        else
        {
            _imgLesson.gameObject.SetActive(false);
            _defaultImgObj.SetActive(true);
        }
    }

    private void OnBtnClick()
    {
        // Passes the base view's DataIndex, not _data, to the listener.
        _onclick?.Invoke(DataIndex);
    }
}
