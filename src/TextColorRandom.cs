/*
 * Gives a Text a colour picked at random from a preset list when it wakes, and again on each call
 * to SetColor.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 文本颜色随机选择
/// </summary>
[RequireComponent(typeof(Text))]
public class TextColorRandom : MonoBehaviour
{
    [SerializeField]
    private Text _txt = null;
    [SerializeField]
    private Color[] _presetColors = null;           //预设颜色

    void Awake()
    {
        // Falls back to the Text component on the same object, which RequireComponent guarantees
        // is present.
        if(_txt == null)
        {
            _txt = GetComponent<Text>();
        }
        SetColor();
    }
    /// <summary>
    /// 文本颜色随机选择
    /// </summary>
    public void SetColor()
    {
        // The integer overload of Random.Range excludes its maximum, so the index falls between 0
        // and Length - 1.
        int index = Random.Range(0, _presetColors.Length);
        _txt.color = _presetColors[index];
    }
}
