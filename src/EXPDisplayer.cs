/*
 * Shows a level badge, level text and an experience bar, and animates gained experience as icons
 * flying to a target point. SetData sets the level and threshold and must come before
 * ShowEXPGetAnima. ShowEXPGetAnima fixes the final value up front. Each icon arrival then raises
 * the bar one step, and the last arrival lands exactly on the final value.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class EXPDisplayer : MonoBehaviour
{
    // 等级图标
    [SerializeField]
    private Image _imgLevel;

    // 等级文本
    [SerializeField]
    private Text _txtLevel;

    [SerializeField]
    private Text _txtEXP;

    // 经验条
    [SerializeField]
    private Slider _slider;

    [SerializeField]
    private Sprite[] _gradeImgs;

    [SerializeField]
    private Image[] _icons;

    [SerializeField]
    private GameObject _acquireAnima;

    [SerializeField]
    private Transform _endPos;

    [SerializeField]
    private AudioClip _audioGet;

    private int _currentEXP;

    // 下个等级经验阈值
    private int _nextEXP;

    private int _targetEXP;

    private void OnDestroy() {
        if (_audioGet != null) {
            _audioGet.UnloadAudioData();
            _audioGet = null;
        }
    }

    // 更新数据0-4，
    public void SetData(int grade, int expValue, int nextEXPValue) {
        // A zero threshold is rejected here because SetCurExpValue divides by it.
        if (nextEXPValue == 0) {
            Debug.LogError("[EXPDisplayer]下一个等级的经验值不可为0");
            return;
        }

        // Out-of-range grades pick the nearest sprite: with five sprites, grade 7 shows sprite 4
        // while the text still reads Lv:7.
        int gradeIndex = Mathf.Clamp(grade, 0, _gradeImgs.Length - 1);
        _imgLevel.sprite = _gradeImgs[gradeIndex];

        if (_txtLevel != null) {
            _txtLevel.text = "Lv:" + grade;
        }

        _nextEXP = nextEXPValue;

        SetCurExpValue(expValue);
    }

    private void SetCurExpValue(int value)
    {
        _currentEXP = value;
        if (_txtEXP != null) {
            _txtEXP.text = _currentEXP + "/" + _nextEXP;
        }

        // For example, 30 of 120 gives a slider value of 0.25.
        _slider.value = _currentEXP / (float)_nextEXP;
    }

    // 经验获得动画播放
    public float ShowEXPGetAnima(Vector3 startPos, int addValue) {
        _targetEXP = _currentEXP + addValue;
        StartCoroutine(IE_EXPGetAnima(startPos, addValue));
        return 1.2f;
    }

    private IEnumerator IE_EXPGetAnima(Vector3 startPos, int addValue) {
        // This is the integer step per icon. The remainder is not lost because the last arrival
        // jumps to _targetEXP: with 50 current, 10 added and 3 icons, the bar reads 53, then 56,
        // then 60.
        int cnt = addValue / _icons.Length;
        for (int i = 0; i < _icons.Length; ++i)
        {
            // 闭包
            int index = i;
            GameObject icon = _icons[i].gameObject;
            _icons[i].transform.position = startPos;
            _icons[i].gameObject.SetActive(true);

            _icons[i].transform.DOMove(_endPos.position, 0.8f)
                .SetEase(Ease.InOutQuad)
                .OnComplete(() =>
                {
                    // Turning the effect off and on again re-enables it on every arrival, even
                    // while it is already active.
                    _acquireAnima.SetActive(false);
                    _acquireAnima.SetActive(true);
                    icon.SetActive(false);
                    if (index == _icons.Length - 1)
                    {
                        SetCurExpValue(_targetEXP);
                    }
                    else
                    {
                        _currentEXP += cnt;
                        SetCurExpValue(_currentEXP);
                    }
                    AudioManager.Instance.PlaySound(_audioGet, false);
                });

            yield return new WaitForSeconds(0.1f);
        }
    }
}
