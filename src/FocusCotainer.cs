using System.Collections.Generic;

/// <summary>
/// The focus items of one focus root, in the order they registered; an inactive container's items can't
/// take focus.
/// </summary>
public class FocusCotainer
{
    public string FocusRooot { get; private set; }
    public List<FocusItem> Items { get; private set; }
    public bool IsActivate { get; private set; }

    public FocusCotainer(string focusRoot)
    {
        FocusRooot = focusRoot;
        Items = new List<FocusItem>();
        IsActivate = true;
    }

    public void AddFocusItem(FocusItem item)
    {
        if (!Items.Contains(item))
        {
            Items.Add(item);
        }
    }

    public void RomoveFocusItem(FocusItem item)
    {
        Items.Remove(item);
    }

    public void SetActivateState(bool isActivate)
    {
        IsActivate = isActivate;
    }
}
