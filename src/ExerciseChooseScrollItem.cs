/*
 * Displays one exercise game cell in a recycled scroller. SetData stores the exercise info, icon
 * and click callback, then RefreshContent sets the name, lock and new-mark state from the info and
 * player data. Filled cells bob up and down on an endless tween whose phase alternates with
 * DataIndex. A tap reports the cell's DataIndex to the callback, and an ExerciseGameOnClick
 * broadcast carrying the same index replays the shake animator.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityFramework;

public class ExerciseChooseScrollItem : YScrollerCellView
{
    [SerializeField] private Image _img;
    [SerializeField] private Text _name;
    [SerializeField] private Text _desc;
    [SerializeField] private GameObject _titleObj;
    [SerializeField] private GameObject _lockObj;
    [SerializeField] private UIButton _btn;
    [SerializeField] private Transform _content;
    [SerializeField] private Animator _shakeAnim;
    [SerializeField] private GameObject _markObj;

    /// <summary>
    /// Guards Awake and OnDestroy so the click callback and broadcast listener are added and
    /// removed at most once per instance.
    /// </summary>
    private bool _isAddListener;
    /// <summary>
    /// Stays true while the float tween runs, so a reused cell that gets SetData again keeps its
    /// tween instead of starting a second one on the same transform.
    /// </summary>
    private bool _isFloatAnimPlaying;
    private Callback<int> _onclick;
    private ExerciseInfo _info;

    private void Awake()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btn.SetClickCallback(OnBtnClick);
            BroadcastManager.AddListener<int>((ushort) EBROADCAST.ExerciseGameOnClick, Shake); //游戏点击刷新事件
        }
    }

    private void OnDestroy()
    {
        if (_isAddListener)
        {
            _btn.RemoveClickCallback(OnBtnClick);
            BroadcastManager.RemoveListener<int>((ushort) EBROADCAST.ExerciseGameOnClick, Shake); //游戏点击刷新事件
            _isAddListener = false;
        }
    }

    /// <summary>
    /// 设置ollectionView内容
    /// </summary>
    public void SetData(ExerciseInfo info, Sprite img, Callback<int> onClick)
    {
        _info = info;
        _onclick = onClick;
        _img.sprite = img;
        RefreshContent();

        // Turned off on every data change so a recycled cell stops shaking; Shake enables it again
        // when needed.
        _shakeAnim.enabled = false;
        if (info == null)
        {
            _isFloatAnimPlaying = false;
            // Empty cells kill the tween and return to the origin, which lets a later SetData
            // start a fresh float.
            _content.DOKill();
            _content.localPosition = Vector3.zero;
        }
        else
        {
            if (!_isFloatAnimPlaying)
            {
                _isFloatAnimPlaying = true;
                // Even indices start high (5 to -5) and odd ones start low (-5 to 5), so
                // neighbouring cells move opposite to each other.
                if (DataIndex % 2 == 0)
                {
                    PlayFloatAnim(5, -5);
                }
                else
                {
                    PlayFloatAnim(-5, 5);
                }
            }
        }
    }

    //播放浮游动画
    private void PlayFloatAnim(float startY, float endY)
    {
        _content.localPosition = new Vector3(_content.localPosition.x, startY, _content.localPosition.z);
        // Each leg takes two seconds at constant speed, and a loop count of -1 means the tween
        // never ends on its own.
        _content.DOLocalMoveY(endY, 2f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
    }

    #region 公共方法

    public override void RefreshContent()
    {
        base.RefreshContent();

        if (_info == null)
        {
            _titleObj.SetActive(false);
            _lockObj.SetActive(false);
            _markObj.SetActive(false);
            _btn.HandleAble = false;
        }
        else
        {
            _name.text = _info.Data.Name;
            _desc.text = _info.Data.Describe;
            _titleObj.SetActive(true);
            // The lock appears only when the exercise is not free, the player has no lesson
            // authority, is outside the experience period, and GameData is present.
            if (_info.IsFree || ProxyPlayer.Instance.HasLessonAuthory ||
                ProxyPlayer.Instance.CurrentUserInfo.GameInfo.IsInExperienceDate)
            {
                _lockObj.SetActive(false);
            }
            else
            {
                _lockObj.SetActive(_info.GameData != null); //是否有充值游戏
            }

            //图标显示
            _markObj.SetActive(false);
            if (_info.GameData != null && _info.Mark != null)
            {
                // The mark stays visible unless a click time is stored for this ID and the mark's
                // update time is earlier than it; equal times still show it because Compare
                // returns 0.
                bool isShowNew = true; //是否显示new
                string key = "ExerciseGameClick" + _info.ID;
                if (PlayerPrefs.HasKey(key))
                {
                    DateTime clickDateTime = TimeUtility.GetDateTime(PlayerPrefs.GetString(key));
                    if (DateTime.Compare(TimeUtility.GetDateTime(_info.Mark.UpdateTimeStamp), clickDateTime) < 0)
                    {
                        isShowNew = false;
                    }
                }

                if (isShowNew)
                {
                    _markObj.SetActive(_info.Mark.Type == EICONTYPE.New); //图标显示
                }
            }

            _btn.HandleAble = true;
        }
    }

    #endregion

    #region 响应

    private void OnBtnClick()
    {
        _onclick?.Invoke(DataIndex);
    }

    private void Shake(int dataIndex)
    {
        // Every cell receives the broadcast, but only an active cell whose DataIndex matches
        // reacts.
        if (gameObject.activeSelf && dataIndex == DataIndex)
        {
            if (!_shakeAnim.enabled)
            {
                _shakeAnim.enabled = true;
            }

            _shakeAnim.Play(0);
        }
    }

    #endregion
}
