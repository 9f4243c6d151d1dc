/*
 * Plays a number of up to 999 aloud from one array of clips, either as a single clip or as a
 * sequence run by a coroutine. It returns the total length in seconds so callers can wait. The
 * array holds digits 0 to 9 at their own indexes, the clip for ten at index 10 (used for 10 itself
 * and after a tens digit), and the clip at index 11 read after a hundreds digit. Multi-clip
 * playback first calls Stop, which ends any running sequence and the sound on AudioManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;

public class NumberAudioPlayer : MonoBehaviour
{
    #region 参数定义

    // 十的音频对应的下标
    private const int TEN_AUDIO_INDEX = 10;

    // 数字对应音频集合
    [SerializeField]
    private AudioClip[] _numberAudios;

    private Coroutine _audioGroupPlayCor;

    #endregion

    #region 生命周期方法

    private void OnDestroy() {
        if (_numberAudios != null) {
            for (int i = 0; i < _numberAudios.Length; ++i) {
                _numberAudios[i].UnloadAudioData();
            }
            _numberAudios = null;
        }
    }

    #endregion

    /// <summary>
    /// 播放数字音频
    /// </summary>
    /// <param name="number">播放的数字</param>
    /// <returns></returns>
    public float Play(int number) {
        // 0~10
        if (number >= 0 && number <= TEN_AUDIO_INDEX) {
            // A single clip plays directly without calling Stop, so a running sequence is not
            // interrupted.
            var audioClip = _numberAudios[number];
            AudioManager.Instance.PlaySound(audioClip, false);
            return audioClip.length;
        }
        // 11~19
        else if (number < 20) {
            Stop();
            float totalTime = 0;
            List<AudioClip> audios = new List<AudioClip>();
            audios.Add(_numberAudios[TEN_AUDIO_INDEX]);
            // For 15, this queues clip 10 and then clip 5.
            int ones = number % TEN_AUDIO_INDEX;
            audios.Add(_numberAudios[ones]);
            for (int i = 0; i < audios.Count; ++i) {
                totalTime += audios[i].length;
            }

            _audioGroupPlayCor = StartCoroutine(IE_AudioGroupPlay(audios));
            return totalTime;
        }
        // 20~999(100)
        else if (number < 1000) {
            Stop();
            float totalTime = 0;
            List<AudioClip> audios = new List<AudioClip>();
            int baiWei = number / 100 % TEN_AUDIO_INDEX;
            int shiWei = number / TEN_AUDIO_INDEX % TEN_AUDIO_INDEX;
            int geWei = number % TEN_AUDIO_INDEX;

            // Traces: 340 gives clips 3, 11, 4, 10; 305 gives 3, 11, 0, 5, with clip 0 for the
            // empty tens place; 300 gives 3, 11; 47 takes the else branch and gives 4, 10, 7.
            if (baiWei > 0) {
                audios.Add(_numberAudios[baiWei]);
                audios.Add(_numberAudios[TEN_AUDIO_INDEX + 1]);
                if (shiWei > 0) {
                    audios.Add(_numberAudios[shiWei]);
                    audios.Add(_numberAudios[TEN_AUDIO_INDEX]);

                    // 加个位
                    if (geWei > 0) {
                        audios.Add(_numberAudios[geWei]);
                    }
                } else {
                    if (geWei > 0) {
                        audios.Add(_numberAudios[0]);
                        audios.Add(_numberAudios[geWei]);
                    }
                }
            } else {
                audios.Add(_numberAudios[shiWei]);
                audios.Add(_numberAudios[TEN_AUDIO_INDEX]);

                if (geWei > 0) {
                    audios.Add(_numberAudios[geWei]);
                }
            }

            for (int i = 0; i < audios.Count; ++i) {
                totalTime += audios[i].length;
            }

            _audioGroupPlayCor = StartCoroutine(IE_AudioGroupPlay(audios));
            return totalTime;
        } else {
            Debug.LogError("不支持1000及以上的数字读音播放");
        }

        return 0;
    }

    public void Stop() {
        if (_audioGroupPlayCor != null) {
            StopCoroutine(_audioGroupPlayCor);
        }

        AudioManager.Instance.StopSound();
    }

    private IEnumerator IE_AudioGroupPlay(List<AudioClip> audios) {
        for (int i = 0; i < audios.Count; ++i) {
            AudioManager.Instance.PlaySound(audios[i], false);
            // Waiting out each clip's length keeps clips from overlapping, so the sequence lasts
            // about the total that Play returned.
            yield return new WaitForSeconds(audios[i].length);
        }
    }
}
