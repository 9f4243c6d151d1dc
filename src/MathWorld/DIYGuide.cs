/*
 * Plays a looping hand animation moving from a start point to an end point to show a drag.
 * BeginGuide places a DIYGuideClick at the start to catch presses, and StopGuide ends the loop and
 * hides the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using System;

namespace MathWorld
{
    public class DIYGuide : MonoBehaviour
    {
        [SerializeField]
        Sprite[] _handSprite;
        [SerializeField]
        Image _handImg;
        [SerializeField]
        DIYGuideClick _guideClick;

        Coroutine _corGuide;

        public void BeginGuide(MathWorldDressData dressData, bool isNewDress, Action<MathWorldDressData> pointerDownCallback, Vector2 sizeDelta, Vector3 beginPos, Vector3 endPos, float timer)
        {
            _guideClick.transform.position = beginPos;
            _guideClick.transform.GetComponent<RectTransform>().sizeDelta = sizeDelta;

            _guideClick.Init(dressData, pointerDownCallback);

            gameObject.SetActive(true);
            _corGuide = StartCoroutine(IMove(beginPos, endPos, timer));
        }

        /// <summary>
        /// One cycle waits 0.5s, switches to sprite 1, waits 0.5s, tweens linearly for timer
        /// seconds, waits 0.2s, reverts to sprite 0, waits 0.5s, then starts the next cycle. With
        /// timer 1, a cycle takes 2.7s.
        /// </summary>
        IEnumerator IMove(Vector3 beginPos, Vector3 endPos, float timer)
        {
            _handImg.transform.position = beginPos;
            yield return new WaitForSeconds(0.5f);
            _handImg.sprite = _handSprite[1];
            yield return new WaitForSeconds(0.5f);

            _handImg.transform.DOMove(endPos, timer).SetEase(Ease.Linear);
            yield return new WaitForSeconds(timer);
            yield return new WaitForSeconds(0.2f);
            _handImg.sprite = _handSprite[0];
            yield return new WaitForSeconds(0.5f);
            // Each cycle replaces _corGuide, so StopGuide stops the latest one.
            _corGuide = StartCoroutine(IMove(beginPos, endPos, timer));
        }

        public void StopGuide()
        {
            if (_corGuide != null)
            {
                StopCoroutine(_corGuide);
                _corGuide = null;
            }

            // Deactivating the object also stops any coroutine still running on it.
            gameObject.SetActive(false);
        }

        
    }
}
