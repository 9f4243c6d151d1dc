/*
 * A focus item that turns a GameTurnResponser with the left and right arrows instead of moving
 * focus. The first left or right press starts a turn session, then each press tweens the
 * responser's z angle by _rotateAngle over _rotateTime; up and down use the base navigation.
 * Confirm or losing focus ends the session, and _isRotating blocks further turns and navigation
 * until the current tween completes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// 焦点框组件：旋转
/// </summary>
public class FocusItemForTurn : FocusItem
{
    [Header("每次旋转角度")]
    [SerializeField]
    private float _rotateAngle = 15;

    [Header("每次旋转时间")]
    [SerializeField]
    private float _rotateTime = 0.3f;

    /// <summary>
    /// Taken from the same GameObject in Awake; the other methods use it without a null check.
    /// </summary>
    private GameTurnResponser _responser;

    private bool _isSelected;

    private bool _isRotating;

    private void Awake()
    {
        _isSelected = false;
        _isRotating = false;
        _responser = this.GetComponent<GameTurnResponser>();
    }

    public override void OnLoseFocus()
    {
        base.OnLoseFocus();
        if (_isSelected)
        {
            OnEndTurn();
        }
    }

    public override void Confirm()
    {
        base.Confirm();

        // When turning is not allowed, Confirm does only the base behaviour.
        if (!_responser.IsCanTurn) return;
        
        // A confirm during a tween is ignored and the session stays open.
        if (!_isRotating)
        {
            OnEndTurn();
        }       
    }

    public override FocusItem GetAdjacentItem(FocusDirection direction, List<FocusItem> items)
    {
        // Returning null keeps focus here, because FocusManager.Focus ignores null.
        if (_isRotating)
        {
            //当前角度旋转未结束，不进行返回
            return null;
        }

        if (direction == FocusDirection.Left || direction == FocusDirection.Right)
        {
            if (!_isSelected)
            {
                OnStartTurn();
            }           
            // Left adds and right subtracts the angle, e.g. with 15 and z at 30 a left press
            // targets 45.
            Rotate(direction == FocusDirection.Left ? _rotateAngle : -_rotateAngle);            
            return null;    //旋转完之后由事件分发相邻节点
        }

        return base.GetAdjacentItem(direction, items);
    }

    /// <summary>
    /// 旋转当前UI，动画
    /// </summary>
    private void Rotate(float addAngle)
    {
        _isRotating = true;
        // localEulerAngles.z lies in 0 to 360, so from 350 a left press of 15 tweens up to 365
        // rather than wrapping to 5.
        float startValue = _responser.transform.localEulerAngles.z;
        float targetValue = _responser.transform.localEulerAngles.z + addAngle;

        // The tween drives a local value and OnUpdate hands each step to _responser.Rotate; the
        // transform is not set directly here.
        DOTween.To(() => {
            return startValue;
        }, (x) => { startValue = x; }, targetValue, _rotateTime)
            .OnUpdate(() =>
            {
                _responser.Rotate(startValue);
            })
            .OnComplete(() =>
            {
                _isRotating = false;
            });
    }

    /// <summary>
    /// 选中调转UI响应
    /// </summary>
    private void OnStartTurn()
    {
        // Session start runs Init, then the pointer-down and begin-turn callbacks, each only if
        // set.
        _isSelected = true;
        _responser.Init();
        _responser.OnPointerDownCallback?.Invoke(_responser);
        _responser.OnBeginTurnCallback?.Invoke(_responser);
    }

    /// <summary>
    /// 结束调转UI响应
    /// </summary>
    private void OnEndTurn()
    {
        _isSelected = false;
        // Clears dragging before the end-turn callback runs.
        _responser.IsDraging = false;
        _responser.OnEndTurnCallback?.Invoke(_responser);
    }
}
