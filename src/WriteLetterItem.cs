/*
 * Prepares one letter prefab for tracing. Init runs once: it builds child layers, moves the
 * prefab's sprite into a new CompleteImg child with an optional drop shadow, then wires every
 * stroke item to the letter and root and gives each one a paint mask canvas under
 * StrokeStartLevel. Prepare needs Init first; it resets the letter for a new attempt and rebuilds
 * each stroke's path. Recycling clears and regathers the stroke canvases.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 汉字则一个图片不可分
/// 字母则一个图片可分多个部分  每一个都会有一个组件 WriteLetterStrokeItem
/// 组件中会记载对应的点
/// </summary>
public class WriteLetterItem : MonoBehaviour
{
    public Image CompleteImg { get; private set; }

    public bool NeedShadow;
    public int ErrorNum { get; set; }

    public WriteLetterStrokeItem[] StrokeItems;

    public Transform StrokeStartLevel { get; private set; }
    public Transform StrokeEndLevel { get; private set; }

    private bool _inited = false;

    private void OnDestroy()
    {
        if (CompleteImg != null && CompleteImg.sprite != null)
        {
            Resources.UnloadAsset(CompleteImg.sprite);
        }
    }

    public void Init(Material mat, Color color, Transform root)
    {
        if (_inited)
        {
            return;
        }

        _inited = true;
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
        // UI children draw in sibling order, so StrokeStartLevel is kept last (on top) and
        // StrokeEndLevel first (underneath).
        StrokeStartLevel = new GameObject("[StrokeStartLevel]").transform;
        StrokeStartLevel.transform.SetParent(transform);
        StrokeStartLevel.transform.SetAsLastSibling();
        StrokeStartLevel.transform.localPosition = Vector3.zero;
        StrokeStartLevel.transform.localScale = Vector3.one;
        StrokeEndLevel = new GameObject("[StrokeEndLevel]").transform;
        StrokeEndLevel.transform.SetParent(transform);
        StrokeEndLevel.transform.SetAsFirstSibling();
        StrokeEndLevel.transform.localPosition = Vector3.zero;
        StrokeEndLevel.transform.localScale = Vector3.one;

        Image img = GetComponent<Image>();
        Transform transform1 = new GameObject("complete").transform;
        CompleteImg = transform1.gameObject.AddComponent<Image>();
        CompleteImg.sprite = img.sprite;
        CompleteImg.SetNativeSize();
        CompleteImg.transform.SetParent(transform);
        CompleteImg.transform.SetAsFirstSibling();
        CompleteImg.transform.localPosition = Vector3.zero;
        CompleteImg.transform.localScale = Vector3.one;
        // After the SetAsFirstSibling calls, the order is shadow, complete image, StrokeEndLevel,
        // then the other children, ending with StrokeStartLevel. The shadow is offset 20 right and
        // 20 down at alpha 25/255.
        if (NeedShadow)
        {
            Image shadowImg = new GameObject("shadow").transform.gameObject.AddComponent<Image>();
            shadowImg.sprite = img.sprite;
            shadowImg.SetNativeSize();
            shadowImg.transform.SetParent(transform);
            shadowImg.transform.SetAsFirstSibling();
            shadowImg.transform.localPosition = Vector3.zero;
            shadowImg.transform.localScale = Vector3.one;
            shadowImg.transform.localPosition += new Vector3(20, -20, 0);
            shadowImg.color = new Color(0, 0, 0, 25.0f / 255f);
        }

        // The prefab's own Image is removed once its sprite has been copied, leaving the complete
        // image and shadow as the visible copies.
        Destroy(img);
        // SetParent appends a child, so walking the strokes backwards leaves stroke 0's newly made
        // canvas last, drawn over later strokes.
        for (int i = StrokeItems.Length - 1; i >= 0; i--)
        {
            StrokeItems[i].Root = root;
            StrokeItems[i].BelongLetter = transform;
            StrokeItems[i].InitPaintMaskCanvas(mat, color, StrokeStartLevel);
        }
    }

    public void Prepare()
    {
        this.CompleteImg.color = Color.white;
        ErrorNum = 0;
        for (int i = 0; i < this.StrokeItems.Length; i++)
        {
            StrokeItems[i].InitPath();
        }
    }

    /// <summary>
    /// 回收笔画用来做擦除用的组件
    /// </summary>
    public void Recycling()
    {
        // Walking backwards again appends stroke 0's canvas last under StrokeStartLevel, restoring
        // the same draw order before each canvas is cleared.
        for (int i = StrokeItems.Length - 1; i >= 0; i--)
        {
            StrokeItems[i].PaintCanvas.transform.SetParent(StrokeStartLevel);
            StrokeItems[i].PaintCanvas.gameObject.SetActive(true);
            StrokeItems[i].PaintCanvas.Clear();
        }
    }
}
