/*
 * Paints brush stamps into a WritePaintCanvas's render texture from screen positions. The
 * constructor copies the brush material and loads the brush texture. SetPaintCanvas must follow
 * before drawing, since it sizes the brush for that canvas and picks up its texture. DrawPoint
 * fills the gap from the previous point with evenly spaced stamps; each stamp is converted to the
 * canvas's UV and blitted through the brush material.
 */
using UnityEngine;

public class WritePaintTool
{
    private Material _paintBrushMatPrefab = null;
    private Material _paintBrushMat = null;
    private Texture _defaultBrushTex = null;

    private RenderTexture _renderTex;

    private Color _defaultColor;

    private const string PAINT_SHADER_PATH = "Shader/WriteWithMe/PaintBrush";

    private const string BRUSH_DEFAULT_TEXTURE = "Texture/WriteBrushDefault";

    private float _brushSize;
    private int _screenWidth;
    private int _screenHeight;
    private float _brushLerpSize;
    private Vector2 _lastPoint;
    private WritePaintCanvas _currentPaintCanvas;

    public WritePaintTool(Color color, Material mat)
    {
        _defaultColor = color;
        _paintBrushMat = Object.Instantiate(mat) as Material;
        _defaultBrushTex = Resources.Load<Texture>(BRUSH_DEFAULT_TEXTURE);
        InitData();
    }


    public void Release()
    {
        Resources.UnloadAsset(_defaultBrushTex);
    }

    public void SetPaintCanvas(WritePaintCanvas writePaintCanvas)
    {
        _currentPaintCanvas = writePaintCanvas;
        CalcBrushSize(_currentPaintCanvas.BrushSize);
        _renderTex = _currentPaintCanvas.TargetRenderTex;
        _lastPoint = Vector2.zero;
    }

    public void DrawPoint(Vector3 vector)
    {
        LerpPaint(vector);
    }

    public void Clear()
    {
        _lastPoint = Vector2.zero;
        _currentPaintCanvas.Clear();
    }


    private void InitData()
    {
        _brushSize = 300.0f;
        // Step between interpolated stamps: the brush texture's mean side divided by 300; for
        // example, a 150 by 150 texture gives 0.5.
        _brushLerpSize = (_defaultBrushTex.width + _defaultBrushTex.height) / 2f / _brushSize;
        _lastPoint = Vector2.zero;
        UpdateBrushMaterial();
        _screenWidth = Screen.width;
        _screenHeight = Screen.height;
    }

    private void UpdateBrushMaterial()
    {
        _paintBrushMat.SetTexture("_BrushTex", _defaultBrushTex);
        _paintBrushMat.SetColor("_Color", _defaultColor);
        _paintBrushMat.SetFloat("_Size", _brushSize);
    }


    public void LerpPaint(Vector2 point)
    {
        Paint(point);
        // Vector2.zero marks that there is no previous point, as after SetPaintCanvas or Clear, so
        // the first point of a stroke gets one stamp only.
        if (_lastPoint == Vector2.zero)
        {
            _lastPoint = point;
            return;
        }

        var distance = Vector2.Distance(point, _lastPoint);
        if (distance > _brushLerpSize)
        {
            float count;
            var direction = (point - _lastPoint).normalized;
            // Adds floor(distance / step) stamps along the line from the previous point; for
            // example, step 0.5 and distance 2 paint at 0.5, 1, 1.5 and 2 beyond it.
            for (int i = 0, max = (int) (distance / _brushLerpSize); i < max; i++)
            {
                count = i;
                var p = _lastPoint + direction * (count + 1) * _brushLerpSize;
                Paint(p);
            }
        }

        _lastPoint = point;
    }

    private void Paint(Vector2 point)
    {
        // Points off the screen are dropped before any stamp.
        if (point.x < 0 || point.x > _screenWidth || point.y < 0 || point.y > _screenHeight)
        {
            return;
        }

        Vector2 uv = new Vector2(point.x / _screenWidth, point.y / _screenHeight);
        uv = _currentPaintCanvas.GetUVPos(point);
        _paintBrushMat.SetVector("_UV", uv);
        if (_currentPaintCanvas != null)
        {
            if (_renderTex == null)
            {
                _renderTex = _currentPaintCanvas.TargetRenderTex;
            }

            Graphics.Blit(_renderTex, _renderTex, _paintBrushMat); // 核心
        }
    }

    /// <summary>
    /// 将value从1-99区间映射到startValue-endValue
    /// </summary>
    /// <param name="value"></param>
    /// <param name="startValue"></param>
    /// <param name="enValue"></param>
    /// <returns></returns>
    private float Remap(float value, float startValue, float enValue)
    {
        float t = (value - 1) / 99f;
        t = (enValue - startValue) * t + startValue;
        return t;
    }

    private void CalcBrushSize(float size)
    {
        if (_currentPaintCanvas == null)
        {
            return;
        }


        // InitParam multiplied the canvas size by Screen.height / 720, with the multiplier 1 that
        // Init passes, so dividing by it again leaves rect size / texture size / brush size. For
        // example, width 400, texture 100 and size 0.5 give 8.
        float times = Screen.height / 720.0f;

        _paintBrushMat.SetFloat("_BrushWidth",
            _currentPaintCanvas.InitTargetCanvasWidth / _defaultBrushTex.width / times / size);
        _paintBrushMat.SetFloat("_BrushHeight",
            _currentPaintCanvas.InitTargetCanvasHeight / _defaultBrushTex.height / times / size);
    }
}
