/*
 * Describes one stroke of a letter as control points and turns them into a path in Root's local
 * space. It also owns the paint canvas that limits ink to this stroke's image. InitPath reads Root
 * and BelongLetter, so both must be assigned before it runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 挂在每一笔上 作为父节点
/// </summary>
public class WriteLetterStrokeItem : MonoBehaviour
{
    public Transform Root { get; set; }
    public Transform BelongLetter { get; set; }

    public List<Vector3> PathList { get; private set; }

    public WriteStrokeType Type = WriteStrokeType.Bezier;
    public Vector3[] PosArray;
    public int CurveCount;
    public int PointNum = 40;
    public float BrushSize = 0.5f;

    /// <summary>
    /// Used to count the points on each Line segment.
    /// </summary>
    private const float LinePointSpace = 5;


    /// <summary>
    /// 遮罩组件，默认动态生成，特殊的笔画有折叠关系的 提前做在预制体内
    /// </summary>
    [Tooltip("遮罩组件，默认动态生成，特殊的笔画有折叠关系的 提前做在预制体内")]
    public WritePaintCanvas PaintCanvas;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; here it seeds one
    /// Bezier curve over the four corners of a 200-unit square.
    /// </summary>
    public void Reset()
    {
        Type = WriteStrokeType.Bezier;
        CurveCount = 1;
        PosArray = new Vector3[]
        {
            new Vector3(-100, 100, 0),
            new Vector3(-100, -100, 0),
            new Vector3(100, -100, 0),
            new Vector3(100, 100, 0),
        };
    }

    public void InitPaintMaskCanvas(Material mat, Color color, Transform parent)
    {
        // The stroke's own Image is hidden, and its texture becomes the canvas mask; its size and
        // local position are copied so the ink area lines up with it.
        GetComponent<Image>().enabled = false;
        if (PaintCanvas == null)
        {
            var paintCanvasGo = new GameObject(gameObject.name + "_Mask");
            paintCanvasGo.AddComponent<RectTransform>();
            paintCanvasGo.transform.SetParent(parent);
            PaintCanvas = paintCanvasGo.gameObject.AddComponent<WritePaintCanvas>();
        }

        PaintCanvas.SetCamera(GameController.Instance.GameSceneCamera);
        PaintCanvas.MaskTexture = GetComponent<Image>().mainTexture;
        PaintCanvas.GetComponent<RectTransform>().sizeDelta =
            GetComponent<RectTransform>().sizeDelta;
        PaintCanvas.transform.localPosition = transform.localPosition;
        PaintCanvas.transform.localScale = Vector3.one;
        PaintCanvas.BrushSize = BrushSize;
        PaintCanvas.Init(mat, color);
    }

    public void InitPath()
    {
        Vector3[] posArray = PosArray;
        for (int i = 0; i < PosArray.Length; i++)
        {
            // Control points are multiplied by the letter's X scale only.
            posArray[i] = (PosArray[i] * this.BelongLetter.localScale.x);
        }

        Vector3 offset = this.Root.transform.InverseTransformPoint(transform.position);
        if (Type == WriteStrokeType.Bezier)
        {
            PathList = new List<Vector3>(LineMoveTool.GetPathList(posArray, offset, CurveCount, PointNum));
        }
        else if (Type == WriteStrokeType.Line)
        {
            PathList = new List<Vector3>();
            for (int i = 1; i < posArray.Length; i++)
            {
                Vector3 direction = posArray[i] - posArray[i - 1];
                direction = direction.normalized;
                // A segment gets ceil(length / 5) points spaced 5 apart from its start; for
                // example, length 12 gives div 2.4 and points at 0, 5 and 10. The segment's end
                // comes from the next segment's first point, and the final entry is replaced by
                // the last control point.
                float div = Vector3.Distance(posArray[i], posArray[i - 1]) / LinePointSpace;
                for (int j = 0; j < div; j++)
                {
                    PathList.Add(posArray[i - 1] + direction * 5 * j);
                }
            }

            PathList[PathList.Count - 1] = posArray[posArray.Length - 1];
            for (int i = 0; i < PathList.Count; i++)
            {
                PathList[i] += offset;
            }
        }
        else if (Type == WriteStrokeType.Dot)
        {
            PathList = new List<Vector3>(new Vector3[] {posArray[0] + offset});
        }
    }
}
