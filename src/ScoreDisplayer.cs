/*
 * Shows the current exercise score from score broadcasts and marks the first time in a run that it
 * passes the history best. At that moment the text turns the win colour, pulses in scale and plays
 * a sound once. A score of 0 resets the mark for a new run. The display also follows the
 * info-visibility broadcast.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using DG.Tweening;

/// <summary>
/// 挑战游戏 - 分数显示
/// </summary>
public class ScoreDisplayer : MonoBehaviour
{
    [SerializeField]
    private GameObject _content = null;
    [SerializeField]
    private Text _txtScore = null;            //分数文本
    [SerializeField]
    private Color _winScoreCol;
    [SerializeField]
    private AudioClip _audioBreak = null;  //破纪录音效

    /// <summary>
    /// Keeps the record effect to once per run; reset only when a score of 0 arrives.
    /// </summary>
    private bool _alreadyWin = false;

    void OnEnable()
    {
        //广播监听
        BroadcastManager.AddListener<int, bool>((ushort)EBroadcastType.GAME_EXERCISE_SCORE_CHANGE, OnScoreChange);
        BroadcastManager.AddListener<bool>((ushort)EBroadcastType.GAME_EXERCISE_UI_INFO_SHOW, ShowOrHideInfo);
    }

    void OnDisable()
    {
        //广播取消监听
        BroadcastManager.RemoveListener<int, bool>((ushort)EBroadcastType.GAME_EXERCISE_SCORE_CHANGE, OnScoreChange);
        BroadcastManager.RemoveListener<bool>((ushort)EBroadcastType.GAME_EXERCISE_UI_INFO_SHOW, ShowOrHideInfo);
    }

    /// <summary>
    /// 当分数发生改变
    /// </summary>
    void OnScoreChange(int score, bool higherThanHistory)
    {
        // The reset runs before the record check, so a run that restarts at 0 can trigger the
        // effect again.
        if (score == 0)
        {
            _alreadyWin = false;
            _txtScore.color = Color.white;
        }

        _txtScore.text = score.ToString();
        if (higherThanHistory && !_alreadyWin)
        {
            _alreadyWin = true;

            _txtScore.color = _winScoreCol;

            // Scales to 1.5 over 0.3 s and yoyos back, so the pulse lasts 0.6 s in all.
            _txtScore.transform.DOScale(1.5f, 0.3f).SetLoops(2, LoopType.Yoyo);
            AudioManager.Instance.PlaySound(_audioBreak, true, 1, null);
        }
    }

    /// <summary>
    /// 显示/隐藏 信息
    /// </summary>
    void ShowOrHideInfo(bool isShow)
    {
        _content.SetActive(isShow);
    }
}
