/*
 * Extends YScroller with access to its cell list and a lookup of the highest visible cell.
 */
using System.Collections.Generic;
using UnityEngine;

public class DIYYScroller : YScroller
{
    public List<YScrollerCellView> AllCells
    {
        get { return _allCells; }
    }

    /// <summary>
    /// Returns the active cell with the largest local y, or null when no cell is active; when two
    /// heights are equal, the one earlier in the list is kept.
    /// </summary>
    public YScrollerCellView TopCell()
    {
        YScrollerCellView top = null;

        for (int i = 0; i < _allCells.Count; i++)
        {
            if (_allCells[i].gameObject.activeInHierarchy)
            {
                if (top == null)
                {
                    top = _allCells[i];
                }
                else if (_allCells[i].transform.localPosition.y > top.transform.localPosition.y)
                {
                    top = _allCells[i];
                }
            }
        }
        return top;
    }
}
