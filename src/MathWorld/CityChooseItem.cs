/*
 * Drives one clickable city tile: an Animator shows it locked, unlocked or waiting to be unlocked,
 * and Move slides and scales it between two reference points. Init stores the unlock level and
 * click handler and shows the object. ChangeState stops any running waiting loop, clears the level
 * text and picks the state's animation. Button clicks reach the handler with the item itself as
 * the argument.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MathWorld
{
    public class CityChooseItem : MonoBehaviour
    {
        #region 私有
        [SerializeField]
        private UIButton _clickBtn;

        [SerializeField]
        private Text _unlockLevelTxt;

        public string CityId;

        [SerializeField]
        private Animator animator;

        private Action<CityChooseItem> _clickCallback;

        private int _unlockLevel;

        /// <summary>
        /// Handle of the waiting loop started by WaitLockState, kept so ChangeState and
        /// PlayUnlockAnimat can stop it.
        /// </summary>
        private Coroutine _unlockCycle;

        public int Index;
        #endregion

        public CityChooseState State
        {
            get;
            private set;
        }

        /// <summary>
        /// Registering here and removing in OnDestroy ties the click subscription to the object's
        /// lifetime.
        /// </summary>
        private void Awake()
        {
            _clickBtn.SetClickCallback(OnBtnClick);
        }

        private void OnDestroy()
        {
            _clickBtn.RemoveClickCallback(OnBtnClick);
        }

        public void Init(int unlockLevel, Action<CityChooseItem> clickCallback)
        {
            _unlockLevel = unlockLevel;
            _clickCallback = clickCallback;
            gameObject.SetActive(true);
        }

        public float PlayUnlockAnimat()
        {
            if (_unlockCycle != null)
            {
                StopCoroutine(_unlockCycle);
                _unlockCycle = null;
            }
            animator.SetTrigger("Activate");
            return animator.GetCurrentAnimatorStateInfo(0).length;
        }

        /// <summary>
        /// 锁定状态
        /// </summary>
        private void LockState()
        {
            if (_unlockLevelTxt != null)
            {
                // An unlock level of 5 shows "LV5".
                _unlockLevelTxt.text = "LV" + _unlockLevel;
            }
            // The trigger name is the enum member's name, so it must match a trigger on the
            // Animator.
            animator.SetTrigger(CityChooseState.Lock.ToString());
        }

        /// <summary>
        /// 已解锁状态
        /// </summary>
        private void UnLockState()
        {
            animator.SetTrigger("Idle");
        }

        /// <summary>
        /// 等待解锁状态
        /// </summary>
        private void WaitLockState()
        {
            _unlockCycle = StartCoroutine(IWaitUclock());
        }

        private IEnumerator IWaitUclock()
        {
            animator.SetTrigger("NonActivated");
            // Re-fires the waiting trigger every 5 seconds until the coroutine is stopped.
            while (true)
            {
                yield return new WaitForSeconds(5);
                animator.SetTrigger("NonActivated");
            }
        }

        public void ChangeState(CityChooseState state)
        {
            // Without this, the old loop would keep firing its trigger into the new state, or a
            // second loop would start beside it.
            if (State == CityChooseState.WaitUnLock && _unlockCycle != null)
            {
                StopCoroutine(_unlockCycle);
                _unlockCycle = null;
            }
            if (_unlockLevelTxt != null)
            {
                // Cleared on every change; only LockState writes it back.
                _unlockLevelTxt.text = "";
            }
            State = state;
            switch (State)
            {
                case CityChooseState.Lock:
                    LockState();
                    break;
                case CityChooseState.UnLock:
                    UnLockState();
                    break;
                case CityChooseState.WaitUnLock:
                    WaitLockState();
                    break;
            }
        }

        private void OnBtnClick()
        {
            _clickCallback?.Invoke(this);
        }

        /// <summary>
        /// 根据进度移动
        /// </summary>
        /// <param name="offsetPercent"></param>
        public void Move(Transform currentPoint, Transform nextPoint, float offsetPercent)
        {
            Vector3 currentPos = currentPoint.localPosition;
            Vector3 nextPos = nextPoint.localPosition;
            Vector3 moveDir = (nextPos - currentPos).normalized;
            // Converting to Vector2 drops z from the distance. With points at (0,0) and (100,0)
            // and offsetPercent 0.25, the tile lands at (25,0); offsetPercent works as a 0 to 1
            // fraction, and values outside that range extrapolate.
            float distance = Vector2.Distance(nextPos, currentPos);
            Vector3 pos = currentPos + distance * offsetPercent * moveDir;
            transform.localPosition = pos;

            float currentScale = currentPoint.localScale.x;
            float nextScale = nextPoint.localScale.x;
            // Scale interpolates the same way from the x scales: 1 to 0.5 at 0.25 gives 0.875,
            // applied to all three axes.
            float scale = currentScale + offsetPercent * (nextScale - currentScale);
            transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
