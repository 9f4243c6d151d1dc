/*
 * Forwards a press on its area to the callback, passing the dress data stored by Init.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace MathWorld
{
    public class DIYGuideClick : MonoBehaviour, IPointerDownHandler
    {
        Action<MathWorldDressData> _pointerDownCallback;
        MathWorldDressData _dressData;
        bool _isNewDress;

        public void Init(MathWorldDressData dressData, Action<MathWorldDressData> pointerDownCallback)
        {
            _dressData = dressData;
            _pointerDownCallback = pointerDownCallback;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Before Init sets a callback, a press does nothing.
            _pointerDownCallback?.Invoke(_dressData);
        }
    }
}
