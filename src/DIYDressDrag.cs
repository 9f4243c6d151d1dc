/*
 * Drags a dress item's sprite under the finger or mouse across the UI and reports where it is to
 * two caller callbacks. Init stores the callbacks and the base scale. Begin loads the sprite,
 * shows the object and starts the drag, and Update then moves it every frame until it is released.
 * Every end path goes through DragUp; a missing sprite, an opened rest panel or a focus change
 * reports the position (int.MaxValue, int.MaxValue) instead of a real drop point.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class DIYDressDrag : MonoBehaviour
{
    [SerializeField]
    private Image _img;

    private Action<MathWorldDressData, Vector2> _dragCallback;
    private Action<MathWorldDressData, Vector2, bool> _upDragCallback;
    private MathWorldDressData _dressData;
    private bool _isDrag = false;
    private Vector3 _originalScale;
    private bool _isFromDressPanel = false;

    private void Start()
    {
        BroadcastManager.AddListener((ushort)BroadcastEvent.UI_REST_PANEL_OPENED, UIRestPanelOpened);
    }

    private void OnDestroy()
    {
        BroadcastManager.RemoveListener((ushort)BroadcastEvent.UI_REST_PANEL_OPENED, UIRestPanelOpened);
    }

    public void Init(Action<MathWorldDressData, Vector2> dragCallback, Action<MathWorldDressData, Vector2, bool> upDragCallback)
    {
        _dragCallback = dragCallback;
        _upDragCallback = upDragCallback;
        // Must run before Begin, since Begin adds to this captured scale; calling it after a
        // decorate drag would capture the enlarged scale.
        _originalScale = transform.localScale;
    }

    public void Begin(MathWorldDressData dressData, bool isFromDressPanel)
    {
        _dressData = dressData;
        _isFromDressPanel = isFromDressPanel;
        var tempSprite = ProxyMathWorld.Instance.GetDressSprite(_dressData.Type, _dressData.Id);
        if (tempSprite == null)
        {
            XMDebug.LogError("DIY界面装扮图片资源获取为空", dressData.Type.ToString(), dressData.Id);
            _upDragCallback?.Invoke(dressData, new Vector2(int.MaxValue, int.MaxValue), _isFromDressPanel);
            return;
        }
        _img.sprite = tempSprite;
        _img.SetNativeSize();
        if (dressData.Type == MathWorld.LandDressType.Decorate)
            transform.localScale = _originalScale + new Vector3(0.2f, 0.2f, 0.2f);
        else
            transform.localScale = _originalScale;
        // Places the sprite under the pointer and fires the first drag callback before the object
        // is activated.
        Drag();
        gameObject.SetActive(true);
        _isDrag = true;
    }
    private void Update()
    {
        if (_isDrag)
        {
            Drag();
            // The drag ends on the frame when no touch remains and the mouse button is released.
            if (Input.touchCount == 0 && !Input.GetMouseButton(0))
            {
                //手指抬起后执行一次
                DragUp(transform.position);
            }
        }
    }

    private void Drag()
    {
        Vector2 curP = Vector2.zero;
        if (Input.touchCount > 0)
        {
            curP = Input.GetTouch(0).position;
        }
        else
        {
            curP = Input.mousePosition;
        }
        transform.position = UIManager.Instance.UICamera().ScreenToWorldPoint(curP);
        // Keeps x and y from the camera conversion but zeroes the local depth, so the sprite stays
        // in its parent's plane.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
        _dragCallback?.Invoke(_dressData, transform.position);
    }
    private void DragUp(Vector2 vec)
    {
        // Clearing the flag first stops Update and the cancel handlers from calling DragUp again.
        _isDrag = false;
        _upDragCallback?.Invoke(_dressData, vec, _isFromDressPanel);
        gameObject.SetActive(false);
    }

    private void UIRestPanelOpened()
    {
        if (_isDrag)
        {
            DragUp(new Vector2(int.MaxValue, int.MaxValue));
        }
    }

    void OnApplicationFocus(bool focus)
    {
        if (_isDrag)
        {
            DragUp(new Vector2(int.MaxValue, int.MaxValue));
        }
    }
}
