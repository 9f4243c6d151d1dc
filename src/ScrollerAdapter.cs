/*
 * Sizes a top-anchored RectTransform once in Awake so that it reaches down to _bottom above the
 * screen's bottom edge. On screens wider than 16:9 it also scales the rect down.
 */
using UnityEngine;

public class ScrollerAdapter : MonoBehaviour
{
    [Header("要求pivot、anchorMin、anchorMax均设置为(0.5f, 1f)")]
    [SerializeField] private float _bottom;

    void Awake()
    {
        RectTransform rt = GetComponent<RectTransform>();
        if (rt == null)
        {
            return;
        }

        float w = rt.sizeDelta.x;
        // The screen's aspect relative to 1280x720. A 16:9 screen gives 1; a 2340x1080 screen
        // gives 1280 * 1080 / (720 * 2340) ≈ 0.82.
        float fourByThreeHeight = 1280 * Screen.height / (720f * Screen.width);
        float fourByThreeSizeDeltaY = 720 * fourByThreeHeight;
        float h = fourByThreeSizeDeltaY + rt.anchoredPosition.y - _bottom;

        float fourByThreeRat = 16f / 9f;
        float curScreenRat = (Screen.width * 1f) / (Screen.height * 1f);
        // Runs only for screens wider than 16:9. Position and scale shrink by the factor, and h is
        // divided by it, so the scaled rect still ends _bottom above the bottom edge.
        if (Mathf.Abs(curScreenRat - fourByThreeRat) > 0.0001 && curScreenRat > fourByThreeRat)
        {
            rt.localScale *= fourByThreeHeight;
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, rt.anchoredPosition.y * fourByThreeHeight);
            h = fourByThreeSizeDeltaY + rt.anchoredPosition.y - _bottom;
            h /= (1f - (1f - fourByThreeHeight));
        }
        rt.sizeDelta = new Vector2(w, h);
    }
}
