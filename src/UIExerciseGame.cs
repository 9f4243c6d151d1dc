/*
 * Shows the in-game overlay for an exercise: a back button, HP icons, the current score and a
 * question counter. Game code drives it only through broadcast messages, which this UI subscribes
 * to in OnCreate and removes in OnDestroy, and the back button itself only broadcasts a back-click
 * event instead of closing anything. Input is enabled or disabled through UI_HANDLE_ABLE_CHANGE
 * messages aimed at this UI's type.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityFramework;

/// <summary>
/// 练习类的游戏界面
/// </summary>
public class UIExerciseGame : UIBase
{
    [SerializeField]
    private UIButton _btnBack;

    [SerializeField]
    private GameObject _infoPannel;

    [SerializeField]
    private Image[] _imgHP;

    [SerializeField]
    private Sprite _hpImg;

    [SerializeField]
    private Sprite _hpGoneImg;

    [SerializeField]
    private Text _txtTopic;

    [SerializeField]
    private Text _txtScore;

    [SerializeField]
    private Color _winScoreCol;

    [SerializeField]
    private AudioClip _audioBreak;

    private bool _isAddListener = false;

    /// <summary>
    /// True once the "beat your record" effect has played in the current run; reset when the score
    /// returns to 0.
    /// </summary>
    private bool _alreadyWin;

    public override void OnCreate()
    {
        base.OnCreate();
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnBack.SetClickCallback(OnBtnBackClick);
            BroadcastManager.AddListener<bool, EUITYPE>(BroadCastType.UI_HANDLE_ABLE_CHANGE, SetHandleAble);
            BroadcastManager.AddListener<int>(BroadCastType.EXERCISE_HP_CHANGE, OnHPChange);
            BroadcastManager.AddListener<int, bool>(BroadCastType.EXERCISE_SCORE_CHANGE, OnScoreChange);
            BroadcastManager.AddListener<int, int>(BroadCastType.EXERCISE_TOPIC_CHANGE, OnTopicSwitch);
            BroadcastManager.AddListener<bool>(BroadCastType.EXERCISE_INFO_HIDE_CHANGE, ShowOrHideInfo);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (_isAddListener)
        {
            _btnBack.RemoveClickCallback(OnBtnBackClick);
            BroadcastManager.RemoveListener<bool, EUITYPE>(BroadCastType.UI_HANDLE_ABLE_CHANGE, SetHandleAble);
            BroadcastManager.RemoveListener<int>(BroadCastType.EXERCISE_HP_CHANGE, OnHPChange);
            BroadcastManager.RemoveListener<int, bool>(BroadCastType.EXERCISE_SCORE_CHANGE, OnScoreChange);
            BroadcastManager.RemoveListener<int, int>(BroadCastType.EXERCISE_TOPIC_CHANGE, OnTopicSwitch);
            BroadcastManager.RemoveListener<bool>(BroadCastType.EXERCISE_INFO_HIDE_CHANGE, ShowOrHideInfo);
            _isAddListener = false;
        }

        // Releases the record-break clip's audio data when the UI is destroyed.
        if(_audioBreak != null)
        {
            _audioBreak.UnloadAudioData();
            _audioBreak = null;
        }
    }

    public override void OnVisible()
    {
        base.OnVisible();
    }

    public override void OnStop()
    {
        base.OnStop();
    }

    public override void OnBackPressed()
    {
        OnBtnBackClick();
    }

    private void SetHandleAble(bool handleAble, EUITYPE uiType)
    {
        // The broadcast carries a target UI type, so only the message meant for this UI changes
        // its input lock.
        if(UIType == uiType)
        {
            _handelAble = handleAble;
        }
    }

    //点击退出按钮
    private void OnBtnBackClick()
    {
        if (_handelAble)
        {
            // Only announces the click; whatever listens for UI_BTN_BACK_CLICK decides what back
            // means during a game.
            BroadcastManager.Broadcast(BroadCastType.UI_BTN_BACK_CLICK);
        }
    }

    private void OnHPChange(int hp)
    {
        // Icons below the hp count show the full sprite, the rest the empty one; with 3 icons and
        // hp 2, icons 0 and 1 are full and icon 2 is empty.
        for (int i = 0; i < _imgHP.Length; i++)
        {
            if( i < hp)
            {
                _imgHP[i].sprite = _hpImg;
            }
            else
            {
                _imgHP[i].sprite = _hpGoneImg;
            }
        }
    }

    private void OnScoreChange(int score, bool higherThanHistory)
    {
        // A score of 0 is taken as a new run, clearing the record state and the highlight colour.
        if (score == 0)
        {
            _alreadyWin = false;
            _txtScore.color = Color.white;
        }
        _txtScore.text = score.ToString();
        // The effect fires only on the first update that beats the stored score: colour change, a
        // scale to 1.5 over 0.3 s played twice as a yoyo (grow then shrink), and the break sound.
        if (higherThanHistory && !_alreadyWin)
        {
            _alreadyWin = true;
            _txtScore.color = _winScoreCol;
            _txtScore.transform.DOScale(1.5f, 0.3f).SetLoops(2, LoopType.Yoyo);
            AudioManager.Instance.PlaySound(_audioBreak, true, 1, null);
        }
    }

    private void OnTopicSwitch(int currentIndex, int totalCount)
    {
        _txtTopic.text = string.Format("题目：{0}/{1}", currentIndex, totalCount);
    }

    private void ShowOrHideInfo(bool isShow)
    {
        _infoPannel.SetActive(isShow);
    }
}
