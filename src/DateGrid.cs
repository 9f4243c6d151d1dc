/*
 * Snaps a vertical picker column to whole cells when a drag ends, by rounding the grid's y offset
 * to a multiple of the cell height.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DateGrid : MonoBehaviour, IEndDragHandler
{
    [Header("请将pivot、anchorMin、anchorMax均设置为(0.5f, 1)")]
    public GridLayoutGroup Grid;

    public void OnEndDrag(PointerEventData aEventData)
    {
        Vector2 position = Grid.GetComponent<RectTransform>().anchoredPosition;
        float moveAxis = position.x;
        float changeAxis = position.y;
        if (changeAxis < 0)
        {
            changeAxis = 0.0f;
        }
        // With cellSize.y 80, y 130 gives 1.625 and snaps to 160. Negative y snaps to 0.
        int ceilAxis = (int)System.Math.Round((changeAxis / Grid.cellSize.y));
        changeAxis = Grid.cellSize.y * ceilAxis;
        Grid.GetComponent<RectTransform>().anchoredPosition = new Vector2(moveAxis, changeAxis);
    }
}
