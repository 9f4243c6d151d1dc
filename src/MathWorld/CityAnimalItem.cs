/*
 * Walks a Spine-animated UI character back and forth along a path of marker transforms and
 * interrupts the walk with one-shot idle animations. Start reads the marker positions into a
 * forward array and a reversed array. It then chains two DOTween path tweens end to end, and each
 * one mirrors the character horizontally before starting the other. A pause comes either from a
 * click or from a timer that fires 10 to 16 seconds after movement starts or resumes. Both pause
 * the tween, play a random idle clip, and call ContinueMove once the clip's duration has passed.
 * _handelAble blocks new clicks from the moment a pause begins until movement resumes.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MathWorld
{
    public class CityAnimalItem : MonoBehaviour
    {
        /// <summary>
        /// Markers in path order; only their local positions are read, and each is used directly as
        /// a local position for this object.
        /// </summary>
        [SerializeField] private Transform[] _lineArray;
        /// <summary>
        /// Each one-way leg takes half this value in seconds, so the default 80 gives 40 seconds
        /// out and 40 seconds back.
        /// </summary>
        [SerializeField] private float _moveTime = 80f; //移动时间系数-基于移动速度
        private Spine.Unity.SkeletonGraphic _skeletonGraphic;//需要全部设置为拥有相同骨骼的动画
        private UIButton _clickBtn;
        /// <summary>
        /// Names of the Spine animations that RandomIdle picks from, each with equal chance.
        /// </summary>
        [SerializeField] private string[] _idleAnimatArray;
        private Vector3[] _posForwardArray;
        private Vector3[] _posBackArray;

        /// <summary>
        /// The tween of the leg now running; it is replaced whenever a leg completes, so PauseMove
        /// and ContinueMove act on whichever leg is current.
        /// </summary>
        private Tweener _tweenerMove;
        /// <summary>
        /// Handle of the pending timer coroutine, kept so a click can stop it; it is cleared when
        /// stopped or when the timer fires.
        /// </summary>
        private Coroutine _noClickRandomIdle;
        private bool _handelAble;

        private void Start()
        {
            // With no markers the object stays still and never becomes clickable, because
            // _handelAble is only set at the end of Start.
            if (_lineArray == null || _lineArray.Length == 0)
            {
                XMDebug.LogError("路线没配置");
                return;
            }

            _skeletonGraphic = GetComponent<Spine.Unity.SkeletonGraphic>();
            _clickBtn = GetComponent<UIButton>();
            _clickBtn.SetClickCallback(OnClick);
            InitLine();
            // Starting on the first marker lets the first forward leg begin without a jump.
            transform.localPosition = _posForwardArray[0];
            PlaySpineAnimat("Move", true);
            PlayForwardMove();
            StartNoClickRandomIdle();
            _handelAble = true;
        }

        private void OnDestroy()
        {
            _clickBtn.RemoveClickCallback(OnClick);
        }

        private void OnClick()
        {
            if (_handelAble)
            {
                _handelAble = false;
                // Stopping the timer first keeps it from starting a second idle on top of this
                // one.
                CancalNoClickRandomIdle();
                PauseMove();
                RandomIdle(ContinueMove);
            }
        }

        private void InitLine()
        {
            _posForwardArray = new Vector3[_lineArray.Length];
            _posBackArray = new Vector3[_lineArray.Length];

            for (int i = 0; i < _lineArray.Length; i++)
            {
                _posForwardArray[i] = _lineArray[i].transform.localPosition;
            }

            // Copy then reverse, so the back leg retraces the same points from last to first;
            // markers A, B, C give a back path of C, B, A.
            System.Array.Copy(_posForwardArray, _posBackArray, _posForwardArray.Length);
            System.Array.Reverse(_posBackArray);//置反
        }

        /// <summary>
        /// 路线前进
        /// </summary>
        private void PlayForwardMove()
        {
            _tweenerMove = transform.DOLocalPath(_posForwardArray, _moveTime / 2f).SetEase(Ease.Linear).OnComplete(() =>
            {
                // Negating the x scale mirrors the character so it faces the way it walks next;
                // PlayBackMove flips it back at the other end.
                transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);
                PlayBackMove();
            });
        }

        /// <summary>
        /// 路线回退
        /// </summary>
        private void PlayBackMove()
        {
            _tweenerMove = transform.DOLocalPath(_posBackArray, _moveTime / 2f).SetEase(Ease.Linear).OnComplete(() =>
            {
                transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);
                PlayForwardMove();
            });
        }

        /// <summary>
        /// 移动暂停
        /// </summary>
        private void PauseMove()
        {
            if (_tweenerMove != null)
            {
                _tweenerMove.Pause();
            }
        }

        /// <summary>
        /// 移动继续
        /// </summary>
        private void ContinueMove()
        {
            // Switches back to the looping walk clip before the tween resumes, since the idle clip
            // was played without looping.
            PlaySpineAnimat("Move", true);
            if (_tweenerMove !=null)
            {
                _tweenerMove.Play();
            }
            // Each resume arms a fresh 10 to 16 second timer.
            StartNoClickRandomIdle();
            _handelAble = true;
        }

        /// <summary>
        /// 随机Idle动画
        /// </summary>
        private void RandomIdle(System.Action action)
        {
            string randomAnimat = _idleAnimatArray[Random.Range(0, _idleAnimatArray.Length)];
            PlaySpineAnimat(randomAnimat, false, true, action);
        }

        /// <summary>
        /// 播放动画
        /// </summary>
        /// <param name="animationName"></param>
        /// <param name="loop"></param>
        /// <param name="hasExitTime"></param>
        /// <param name="action"></param>
        private void PlaySpineAnimat(string animationName, bool loop, bool hasExitTime = true, System.Action action = null)
        {
            if (_skeletonGraphic)
            {
                var animat = _skeletonGraphic.SkeletonData.FindAnimation(animationName);
                if (animat != null)
                {
                    // With hasExitTime false the skeleton is reset to its setup pose and all
                    // tracks are cleared before the new clip starts; otherwise the clip simply
                    // replaces track 0.
                    if (!hasExitTime)
                    {
                        _skeletonGraphic.Skeleton.SetToSetupPose();
                        _skeletonGraphic.AnimationState.ClearTracks();
                    }
                    _skeletonGraphic.AnimationState.SetAnimation(0, animationName, loop);

                    if (action != null)
                    {
                        // The callback is timed by the clip's Duration rather than by a Spine
                        // event, and it is scheduled even for looping clips.
                        StartCoroutine(IDelayCallback(animat.Duration, action));
                    }
                }
                else
                {
                    XMDebug.Log(animationName, "Spine动画不存在");
                }
            }
        }

        private IEnumerator IDelayCallback(float timer, System.Action action)
        {
            yield return new WaitForSeconds(timer);
            action?.Invoke();
        }

        private void CancalNoClickRandomIdle()
        {
            if (_noClickRandomIdle != null)
            {
                StopCoroutine(_noClickRandomIdle);//停止无点击随机动画
                _noClickRandomIdle = null;
            }
        }

        private void StartNoClickRandomIdle()
        {
            _noClickRandomIdle = StartCoroutine(INoClickRandomIdle());
        }

        /// <summary>
        /// 无点击时的随机
        /// </summary>
        /// <returns></returns>
        private IEnumerator INoClickRandomIdle()
        {
            yield return new WaitForSeconds(Random.Range(10f, 16f));
            // Blocking clicks here keeps a click during the idle from pausing again and queuing a
            // second ContinueMove.
            _handelAble = false;
            // Cleared before the idle starts so the handle no longer points at this finished
            // coroutine.
            _noClickRandomIdle = null;
            PauseMove();
            RandomIdle(ContinueMove);
        }
    }
}
