/*
 * Gives a UI rectangle a paintable render texture, shown through a RawImage child whose material
 * combines a fill colour and a mask texture. It also maps screen positions to UV coordinates
 * inside that rectangle. Init should run after MaskTexture is set; it sets RectTrans before
 * InitRenderTexture reads its size. It then creates the lower-left marker, which
 * ReCalcRenderTextureParam needs and returns early without. GetUVPos reprojects both markers on
 * every call, so moving the canvas or camera is picked up.
 */
using UnityEngine;
using UnityEngine.UI;

public class WritePaintCanvas : MonoBehaviour
{
    private RawImage _targetRawImage;
    private Camera _curCamera;

    public RenderTexture TargetRenderTex { get; set; }
    public float BrushSize { get; set; }
    public float TargetCanvasWidth { get; private set; }
    public float TargetCanvasHeight { get; private set; }
    public float InitTargetCanvasWidth { get; private set; }
    public float InitTargetCanvasHeight { get; private set; }

    public Texture MaskTexture { get; set; }
    public RectTransform RectTrans { get; private set; }
    private RectTransform _leftLowerRectTrans;
    private Vector2 _leftLowerScreenPos;
    private Vector2 _centerScreenPos;

    public void Init(Material mat, Color color)
    {
        _targetRawImage = new GameObject("BG").AddComponent<RawImage>();
        // The material is instantiated so this canvas's colour and textures do not change the mat
        // asset shared by other canvases.
        _targetRawImage.material = Instantiate(mat) as Material;
        _targetRawImage.material.SetColor("_FillColor", color);
        _targetRawImage.material.SetTexture("_MainTex", TargetRenderTex);
        _targetRawImage.material.SetTexture("_Mask", MaskTexture);
        _targetRawImage.raycastTarget = true;
        _targetRawImage.rectTransform.SetParent(transform);
        _targetRawImage.rectTransform.anchoredPosition3D = Vector3.zero;
        // Stretch anchors with zero offsets make the image fill the canvas rectangle exactly.
        _targetRawImage.rectTransform.anchorMax = Vector2.one;
        _targetRawImage.rectTransform.anchorMin = Vector2.zero;
        _targetRawImage.rectTransform.anchoredPosition = Vector2.zero;
        _targetRawImage.rectTransform.offsetMax = Vector2.zero;
        _targetRawImage.rectTransform.offsetMin = Vector2.zero;
        _targetRawImage.rectTransform.localScale = Vector3.one;
        _targetRawImage.rectTransform.localEulerAngles = Vector3.zero;
        _targetRawImage.rectTransform.SetSiblingIndex(1);
        RectTrans = GetComponent<RectTransform>();
        InitRenderTexture();
        CreateLeftLowerPoint();
        InitParam(1); // 当rendertex的长宽比和该图片长宽比相同时，才能比例相同
    }

    public void SetCamera(Camera curCam)
    {
        _curCamera = curCam;
        ReCalcRenderTextureParam();
    }

    public void CreateLeftLowerPoint()
    {
        _leftLowerRectTrans = new GameObject("LeftLowerPoint").AddComponent<RectTransform>();
        _leftLowerRectTrans.SetParent(transform);
        _leftLowerRectTrans.anchorMax = Vector2.zero;
        _leftLowerRectTrans.anchorMin = Vector2.zero;
        _leftLowerRectTrans.anchoredPosition = Vector2.zero;
    }

    public void InitParam(float renderTexTimes = 1.0f)
    {
        if (renderTexTimes <= 0.0f)
        {
            renderTexTimes = 1.0f;
        }

        // Height is the rect height scaled by Screen.height / 720 and the multiplier, and width
        // keeps the rect's aspect ratio. For example, a 200 by 100 rect on a 1440-pixel-high
        // screen with multiplier 1 gives 400 by 200.
        TargetCanvasHeight = _targetRawImage.rectTransform.rect.height * (Screen.height * 1.0f / 720) * renderTexTimes;
        TargetCanvasWidth = TargetCanvasHeight * (_targetRawImage.rectTransform.rect.width /
                                                  _targetRawImage.rectTransform.rect.height);
        InitTargetCanvasWidth = TargetCanvasWidth;
        InitTargetCanvasHeight = TargetCanvasHeight;
    }

    public void InitRenderTexture()
    {
        // The temporary texture matches the rect size, truncated to whole pixels, with a 32-bit
        // depth buffer, and is returned in OnDestroy.
        TargetRenderTex = RenderTexture.GetTemporary(
            (int) this.RectTrans.sizeDelta.x, (int) this.RectTrans.sizeDelta.y, 32);
        _targetRawImage.texture = TargetRenderTex;

        // Clears to transparent white, then restores whichever render texture was active, so other
        // rendering is not redirected.
        RenderTexture currentActiveRT = RenderTexture.active;
        RenderTexture.active = TargetRenderTex;
        GL.Clear(true, true, new Color(1f, 1f, 1f, 0f));
        RenderTexture.active = currentActiveRT;
    }

    public void Clear()
    {
        RenderTexture currentActiveRT = RenderTexture.active;
        RenderTexture.active = TargetRenderTex;
        GL.Clear(true, true, new Color(1f, 1f, 1f, 0f));
        RenderTexture.active = currentActiveRT;
    }

    public void ReCalcRenderTextureParam()
    {
        if (_leftLowerRectTrans == null)
        {
            return;
        }

        _centerScreenPos = _curCamera.WorldToScreenPoint(this.RectTrans.position);
        _leftLowerScreenPos = _curCamera.WorldToScreenPoint(_leftLowerRectTrans.position);
    }

    public Vector2 GetUVPos(Vector2 screenPos)
    {
        ReCalcRenderTextureParam();
        // The centre-to-corner distance is doubled to get the full on-screen size, which holds
        // when the pivot is at the rect's centre. Example: centre x 500 and corner x 400 give
        // width 200, so screen x 450 maps to u 0.25; positions outside the rect fall outside 0 to
        // 1.
        float width = (_centerScreenPos.x - _leftLowerScreenPos.x) * 2;
        float height = (_centerScreenPos.y - _leftLowerScreenPos.y) * 2;
        return new Vector2((screenPos.x - _leftLowerScreenPos.x) / width, (screenPos.y - _leftLowerScreenPos.y) / height);
    }

    private void OnDestroy()
    {
        Resources.UnloadAsset(MaskTexture);

        _targetRawImage.texture = null;
        RenderTexture.ReleaseTemporary(TargetRenderTex);
    }
}
