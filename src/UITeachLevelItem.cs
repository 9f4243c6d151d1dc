/*
 * Draws one numbered normal-level button and reports its clicks with its level as the argument.
 * SetData picks colors from the level's state and sets the lock from the player's access. It
 * restores the spinning current ring from the last choice saved in PlayerPrefs, and shows the new
 * mark only until a click newer than the mark's update time has been saved.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UITeachLevelItem : MonoBehaviour
{
    public RectTransform RectTransform;
    [SerializeField]
    private UIButton _btn;
    [SerializeField]
    private Image _bg;
    [SerializeField]
    private Text _txtIndex;
    [SerializeField]
    private GameObject _lockObj;
    [SerializeField]
    private GameObject _currentObj;
    [SerializeField]
    private GameObject _markObj;
    [SerializeField]
    private Sprite[] _btnBgs;
    /// <summary>
    /// Both color arrays are indexed 0 for available, 1 for levels with user info and 2 for
    /// unavailable, so each needs three entries.
    /// </summary>
    [SerializeField]
    private Color[] _bgColors;
    [SerializeField]
    private Color[] _txtColors;

    

    private LevelInfo _info;
    private Callback<LevelInfo> _onClick;
    private void Awake()
    {
        _btn.SetClickCallback(OnBtnClick);
    }
    private void OnDestroy()
    {
        _btn.RemoveClickCallback(OnBtnClick);
    }

    public void SetData(LevelInfo info, Callback<LevelInfo> onClick)
    {
        _info = info;
        _onClick = onClick;

        // Shows a 1-based number: IndexInLesson 0 is displayed as 1.
        _txtIndex.text = (info.IndexInLesson + 1).ToString();

        // A level with user info keeps the normal sprite but takes color 1, whatever its
        // availability.
        if (info.UserInfo != null)
        {
            _bg.sprite = _btnBgs[0];
            _bg.color = _bgColors[1];
            _txtIndex.color = _txtColors[1];
        }
        else
        {
            if (info.IsAvailable)
            {
                _bg.sprite = _btnBgs[0];
                _bg.color = _bgColors[0];
                _txtIndex.color = _txtColors[0];
            }
            else
            {
                _bg.sprite = _btnBgs[1];
                _bg.color = _bgColors[2];
                _txtIndex.color = _txtColors[2];
            }
        }

        // Lesson access or the experience period unlocks every level; otherwise only non-free
        // levels show the lock.
        if(ProxyPlayer.Instance.HasLessonAuthory|| ProxyPlayer.Instance.CurrentUserInfo.GameInfo.IsInExperienceDate)
        {
            _lockObj.SetActive(false);
        }
        else
        {
            _lockObj.SetActive(!info.IsFree);
        }

        string curVal = _info.LessonID + "-" + _info.IndexInLesson;
        string cachedVal = "";
        string key = "LastLevelIndex" + ProxyPlayer.Instance.CurrentUserInfo.Id;
        if (PlayerPrefs.HasKey(key))
        {
            cachedVal = PlayerPrefs.GetString(key);
        }
        // Matches the "LessonID-Index" string the choose window saves on click.
        if (!string.IsNullOrEmpty(cachedVal) &&  curVal.Equals(cachedVal))
        {
            ShowOrHideCurObj(true);
        }
        else
        {
            ShowOrHideCurObj(false);
        }
        _markObj.SetActive(false);
        if (info.GameData != null && info.Mark != null)
        {
            bool show = true;
            string key2 = "TeachLevelClick" + info.LessonID + "-" + (info.IndexInLesson + 1);
            if (PlayerPrefs.HasKey(key2))
            {
                DateTime cachedTime = TimeUtility.GetDateTime(PlayerPrefs.GetString(key2));
                // The mark stays hidden when it was updated before the saved click time; with no
                // saved time it is shown.
                if (DateTime.Compare(TimeUtility.GetDateTime(info.Mark.UpdateTimeStamp),cachedTime) < 0)
                {
                    show = false;
                }
            }
            if (show)
            {
                _markObj.SetActive(info.Mark.Type == EICONTYPE.New);
            }
        }
    }

    /// <summary>
    /// 显示或隐藏当前的标记
    /// </summary>
    public void ShowOrHideCurObj(bool isShow)
    {
        // Killing running tweens and resetting the rotation first keeps repeated calls from
        // stacking rotations.
        _currentObj.transform.DOKill();
        _currentObj.transform.localEulerAngles = Vector3.zero;
        if (isShow)
        {
            _currentObj.SetActive(true);
            // One full turn every 3.5 seconds at constant speed, looping until killed.
            _currentObj.transform.DORotate(new Vector3(0, 0, -360), 3.5f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1);
        }
        else
        {
            _currentObj.SetActive(false);
        }
    }

    /// <summary>
    /// 隐藏新的标签
    /// </summary>
    public void HideMark()
    {
        _markObj.SetActive(false);
    }


    private void OnBtnClick()
    {
        _onClick?.Invoke(_info);
    }
}
