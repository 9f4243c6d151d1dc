/*
 * Moves an answer option on and off screen with DOTween, starting from the local position captured
 * in Start. Entry either rises 380 units, slides to local x 0, or moves to a given world position,
 * all over 0.7 s. Exit slides down to local y -650 over 0.5 s. ResetPos stops running tweens and
 * puts the option back at its start. The callback passed to each movement runs when the tween
 * completes.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

/// <summary>
/// 选项描述类型
/// </summary>
public enum E_OptionAccessType
{
    None,           //无
    Up,             //往上走
    Down,           //往下走
    Left,           //往左走
    Right,          //往右走
}

/// <summary>
/// 所有选项的通用控制器
/// </summary>
public class OptionAllControl : MonoBehaviour
{
    /// <summary>
    /// Captured in Start; every entry begins from here, so the scene position of the object defines
    /// the off-screen start.
    /// </summary>
    private Vector3 startPos;               //启动初始位置
    private float _accessTime;              //直接生成的时间
    private float _quitTime;                //直接下去的时间

    private bool _inited;

    void Start()
    {
        startPos = transform.localPosition; //设置初始位置

        // Set in Start, so movement calls made before Start tween with a duration of 0.
        _accessTime = 0.7f;
        _quitTime = 0.5f;

        _inited = true;
    }

    /// <summary>
    /// 重置位置信息
    /// </summary>
    public void ResetPos()
    {
        // Before Start has run, startPos is not yet captured, so a reset is skipped.
        if(!_inited) 
        {
            return;
        }

        // Killing without completing stops any entry or exit and keeps its OnComplete callback
        // from running.
        transform.DOKill(false);
        transform.localPosition = startPos;
    }

    /// <summary>
    /// 选项进入 注：从下往上进入
    /// </summary>
    public void OptionAccess(bool isUp, UnityAction callback = null)
    {
        transform.localPosition = startPos; //重置位置

        Vector3 firstTargetPos = transform.localPosition;
        if(!isUp)
        {
            // When isUp is false, the option slides horizontally to local x 0 and keeps its start
            // y; when it is true, it rises 380 units from the start.
            firstTargetPos.x = 0;
        }
        else
        {
            firstTargetPos.y += 380f;
        };

        //选项逐渐上升
        transform.DOLocalMove(firstTargetPos, _accessTime)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
    }

    /// <summary>
    /// 选项进入 注：从屏外左侧弹出，退出方式统一为下面滑出
    /// </summary>
    public void OptionAccess(Vector3 targetPos, UnityAction callback = null)
    {
        // Unlike the other movements, targetPos is in world space because DOMove is used.
        transform.localPosition = startPos; //重置位置

        //选项逐渐上升
        transform.DOMove(targetPos, _accessTime)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
    }

    /// <summary>
    /// 选项退出 注：统一为下面滑出
    /// </summary>
    public void OptionQuit(UnityAction callback = null)
    {
        //选项逐渐下降
        transform.DOLocalMoveY(-650f, _quitTime)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                // The callback runs only after the option reaches local y -650; a ResetPos during
                // the slide keeps it from running.
                if (callback != null)
                {
                    callback();
                }
            });
    }
}
