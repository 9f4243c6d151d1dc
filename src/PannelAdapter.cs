/*
 * On wake, shrinks this object once when the screen is wider than 16:9.
 */
using UnityEngine;

public class PannelAdapter : MonoBehaviour
{
    private void Awake()
    {
        RectTransform rect = GetComponent<RectTransform>();
        if (rect == null)
        {
            return;
        }
        var standScale = 16f / 9;
        float scale = Screen.width * 1.0f / (Screen.height * 1.0f);
        if (Mathf.Abs(scale - standScale) > 0.0001 && scale > standScale)
        {
            // At 2400 by 1080 the factor is 1080 / 2400 × 16/9 = 0.8, multiplied onto the existing
            // scale.
            float s = Screen.height * 1.0f / (Screen.width * 1.0f) * standScale;
            rect.transform.localScale *= s;
        }
    }
}
