using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Something the TV remote can focus: while enabled it is registered with FocusManager in the container
/// named by its focus root; the arrow keys move focus to the nearest item in that direction, and the OK key
/// confirms (clicks) the focused item.
/// </summary>
public class FocusItem : MonoBehaviour
{
    [Header("焦点容器名")]
    [SerializeField]
    private string _focusRoot = "";

    [Header("是否优先获得焦点")]
    [SerializeField]
    private bool _isPreferent;

    [Header("位置是否每帧更新")]
    [SerializeField]
    private bool _isUpatePos;

    /// <summary>The name of the container the item belongs to.</summary>
    public string FocusRoot
    {
        get { return _focusRoot; }
    }

    /// <summary>Whether the item takes focus before the others of its list.</summary>
    public bool IsPreferent
    {
        get { return _isPreferent; }
    }

    /// <summary>Whether the item moves by itself, so the focus tip follows it every frame.</summary>
    public bool IsUpatePos
    {
        get { return _isUpatePos; }
    }

    protected virtual void OnEnable()
    {
        if (FocusManager.Instance != null)
        {
            FocusManager.Instance.Register(this);
        }
    }

    protected virtual void OnDisable()
    {
        if (FocusManager.Instance != null)
        {
            FocusManager.Instance.UnRegister(this);
        }
    }

    public virtual void OnFocus()
    {
    }

    public virtual void OnLoseFocus()
    {
    }

    /// <summary>Clicks the item's button, if it has one.</summary>
    public virtual void Confirm()
    {
        Button button = GetComponent<Button>();
        if (button != null && button.interactable)
        {
            button.onClick.Invoke();
        }
    }

    /// <summary>The item's screen position (a UI object's world position on an overlay canvas).</summary>
    public virtual Vector3 GetPosition()
    {
        return transform.position;
    }

    /// <summary>
    /// The nearest other item lying in the direction (its offset along that axis positive), where a step
    /// sideways counts twice as far as a step ahead; null when there is none.
    /// </summary>
    public virtual FocusItem GetAdjacentItem(FocusDirection direction, List<FocusItem> items)
    {
        Vector3 position = GetPosition();
        FocusItem nearest = null;
        float nearestCost = float.MaxValue;
        foreach (FocusItem item in items)
        {
            if (item == this || item == null)
            {
                continue;
            }
            Vector3 offset = item.GetPosition() - position;
            float ahead = direction == FocusDirection.Right ? offset.x
                : direction == FocusDirection.Left ? -offset.x
                : direction == FocusDirection.Up ? offset.y
                : -offset.y;
            float aside = direction == FocusDirection.Left || direction == FocusDirection.Right ? offset.y : offset.x;
            float cost = ahead + 2 * Mathf.Abs(aside);
            if (ahead > 0 && cost < nearestCost)
            {
                nearest = item;
                nearestCost = cost;
            }
        }
        return nearest;
    }
}
