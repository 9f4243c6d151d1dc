/*
 * Runs a letter-tracing exercise in which the player drags a pointer along each stroke's path
 * points, one point at a time. Init must run once before StartWrite. StartWrite picks a letter and
 * caches stroke 0's path in both local and screen space. Each frame, Update runs WriteCheck, which
 * compares the touch with the point at _lastSuccessPosIndex, paints hits, and resets or pauses on
 * release; a finished stroke moves on to the next stroke or to the done callback. Broadcast
 * messages toggle input and trigger AutoWrite, a coroutine that plays every stroke point by point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityFramework;

public class WriteController : MonoBehaviour
{
    /// <summary>
    /// When true, releasing the pointer keeps the reached point and fires the pause callback
    /// instead of resetting the stroke to its first point.
    /// </summary>
    [Header("是否允许停在中途再继续")]
    [SerializeField]
    private bool _allowUnfinish;
    /// <summary>
    /// When true, each hit paints at the path point itself and the icon snaps to it, rather than
    /// following the actual touch position.
    /// </summary>
    [Header("是否不使用用户描点生成描红轨迹")]
    [SerializeField]
    private bool _dontUseUserTouchPos;

    [SerializeField]
    private float _touchMax = 80; //此为宽度为1280时的测量值
    [SerializeField]
    private Transform _letterResRoot;
    [SerializeField]
    private WriteLetterItem[] _letters;
    [SerializeField]
    private GameObject _moveTargetIcon;
    [SerializeField]
    private Color _fillColor;
    [SerializeField]
    private Material _maskAlphaMat;
    [SerializeField]
    private Material _paintBrushMat;

    private bool _isInit;
    private bool _handleAble = true;
    private Camera _camera;
    private WritePaintTool _paintTool;
    private RectTransform _rectTransform;
    private Transform _letterLevel;
    private Transform _startEndIconLevel;

    private Callback _userStartWriteCallback; //当用户开始以任意形式描红
    private Callback _userPauseWriteCallback; //当用户停止描红（必然不是以正确方式完成）
    private Callback _writePointSuccessCallback; //当完成正确的一步
    private Callback _writePointFailCallback; //当出现错误的一步
    private Callback _writeDoneCallback; //当完成描红

    private WriteLetterItem _currentLetter; //当前使用的字母资源
    private List<Vector3> _pathList; //相对于字母父物体的路线点list
    private Vector3[] _pathInScreenList; //屏幕空间的路线list
    private int _strokeIndex; //使用的笔画
    private int _lastSuccessPosIndex; //上一个通过点的序号
    private bool _isStrokeOver; //是否完成了笔划
    private bool _currentTouchSuccess; //极快速特判所使用的判断
    private Vector3 _lastMousePos; //极快速特判所使用的判断

    private bool _isStart;
    private bool _isWritting;

    #region 内部逻辑

    void Awake()
    {
        // These listeners are removed again in OnDestroy, so the broadcast manager keeps no
        // reference to a destroyed controller.
        BroadcastManager.AddListener<bool>((ushort)EditerBroadcastType.ModuleHandleAble, SetHandleAble);
        BroadcastManager.AddListener((ushort)EditerBroadcastType.DemoStop, AutoWrite);
    }

    void OnDestroy()
    {
        BroadcastManager.RemoveListener<bool>((ushort)EditerBroadcastType.ModuleHandleAble, SetHandleAble);
        BroadcastManager.RemoveListener((ushort)EditerBroadcastType.DemoStop, AutoWrite);
        _writeDoneCallback = null;
        _writePointFailCallback = null;
        _writePointSuccessCallback = null;
        _paintTool.Release();
    }

    void Update()
    {
        // Only input checking depends on _handleAble; a stroke that WriteCheck flags as over is
        // handled in the same frame by the check below.
        if (_handleAble && _isStart)
        {
            WriteCheck();
        }
        if (_isStart && _isStrokeOver)
        {
            OnStrokeWriteDone();
        }
    }

    void SetHandleAble(bool handleAble)
    {
        _handleAble = handleAble;
    }

    #endregion

    #region 接口区，按照标准使用流程罗列

    //1.初始化，需要外部置入专属的绘画材质和填充颜色
    public void Init()
    {
        // Repeat calls are ignored; on an empty letter array it returns before setting _isInit, so
        // a later call can try again.
        if (_isInit)
        {
            return;
        }
        if (_letters == null || _letters.Length == 0)
        {
            Debug.LogError("[Write]字母预制体资源未配置，初始化失败");
            return;
        }
        _isStart = false;
        _paintTool = new WritePaintTool(_fillColor, _paintBrushMat);
        _camera = GameController.Instance.GameSceneCamera;
        _rectTransform = this.GetComponent<RectTransform>();
        _letterLevel = new GameObject("[LetterLevel]").transform;
        _letterLevel.transform.SetParent(this.transform);
        _letterLevel.transform.localPosition = Vector3.one;
        _letterLevel.transform.localScale = Vector3.one;
        _startEndIconLevel = new GameObject("[StartEndIconLevel]").transform;
        _startEndIconLevel.transform.SetParent(this.transform);
        _startEndIconLevel.transform.localPosition = Vector3.one;
        _startEndIconLevel.transform.localScale = Vector3.one;
        // The prefab reference is replaced by its clone, and every later use of _moveTargetIcon
        // moves that clone.
        _moveTargetIcon = GameObject.Instantiate(_moveTargetIcon, _startEndIconLevel);
        _moveTargetIcon.transform.localPosition = Vector3.zero;
        _moveTargetIcon.transform.localScale = Vector3.one;

        // Example: on a 1920-wide screen, 80 becomes 80 * 1.5 = 120 pixels.
        _touchMax *= Screen.width / 1280f;
        // Roughly 1.7778.
        float standRatio = (float)(16 / (float)9);
        float currentRatio = Screen.width * 1.0f / (Screen.height * 1.0f);
        //适配描点范围，然而因为目前基于宽度判断差异，当不是16：9的情况下宽度比仍不够
        if (Mathf.Abs(currentRatio - standRatio) > 0.0001 && currentRatio > standRatio)
        {
            float heightScale = (Screen.height * 1.0f) / (Screen.width * 1.0f) * standRatio;
            _touchMax *= heightScale;
        }

        _isInit = true;
    }

    public void SetUserStartWriteCallback(Callback onUserStartWrite)
    {
        _userStartWriteCallback = onUserStartWrite;
    }

    public void SetUserPauseWriteCallback(Callback onUserPauseWrite)
    {
        _userPauseWriteCallback = onUserPauseWrite;
    }

    public void SetWriteDoneCallback(Callback onWriteDone)
    {
        _writeDoneCallback = onWriteDone;
    }

    public void SetWritePointSuccessCallback(Callback onWritePointSuccess)
    {
        _writePointSuccessCallback = onWritePointSuccess;
    }

    public void SetWritePointFailCallback(Callback onWritePointFail)
    {
        _writePointFailCallback = onWritePointFail;
    }

    //具体选择显示的资源
    public void StartWrite(int letterIndex)
    {
        // The index must be below the array length.
        if (letterIndex >= _letters.Length)
        {
            Debug.LogError("[Write]资源序号超出配置数组");
            return;
        }
        _strokeIndex = 0;
        if (_currentLetter != null)
        {
            // The previous letter is returned to the resource root and recycled before the new one
            // is prepared.
            _currentLetter.transform.SetParent(_letterResRoot);
            _currentLetter.Recycling();
        }
        _currentLetter = _letters[letterIndex];
        _currentLetter.Init(_maskAlphaMat, _fillColor, this.transform);
        _currentLetter.transform.SetParent(_letterLevel);
        _currentLetter.Prepare();
        WriteLetterStrokeItem strokeItem = _currentLetter.StrokeItems[_strokeIndex];
        InitStrokeState(strokeItem);

        _isStart = true;
    }

    private void InitStrokeState(WriteLetterStrokeItem strokeItem)
    {
        _lastSuccessPosIndex = 0;
        _isStrokeOver = false;
        _currentTouchSuccess = false;
        _lastMousePos = Vector3.zero;
        _pathList = strokeItem.PathList;
        // Screen positions are computed once per stroke with the camera as it is now, and every
        // hit test uses them.
        _pathInScreenList = new Vector3[_pathList.Count];
        for (int i = 0; i < _pathList.Count; i++)
        {
            // Path points are local to this transform; they become world points (z dropped by the
            // Vector2) and then screen points.
            Vector2 pathItemPos = this.transform.TransformPoint(_pathList[i]);
            _pathInScreenList[i] = _camera.WorldToScreenPoint(pathItemPos);
        }
        _paintTool.SetPaintCanvas(strokeItem.PaintCanvas);
        StopGuide();
        _moveTargetIcon.transform.localPosition = strokeItem.PathList[0];
        // The icon is turned from the current point toward the next one; the Clamp keeps the index
        // valid when the current point is the last.
        _moveTargetIcon.transform.eulerAngles = new Vector3(0, 0, LineMoveTool.GetVector(_pathList[Mathf.Clamp(_lastSuccessPosIndex + 1, 0, _pathList.Count - 1)], _pathList[_lastSuccessPosIndex]));
        _moveTargetIcon.transform.localScale = strokeItem.BelongLetter.localScale;
        _moveTargetIcon.SetActive(true);
    }

    //6.可开启描红引导
    public float ShowGuide()
    {
        // Returns 0 while the player is writing, so a caller can tell that no guide was played.
        if (_isWritting)
        {
            return 0;
        }
        float duration = 0.5f;
        //取得当前点后最多15个点
        int length = _pathList.Count - _lastSuccessPosIndex;
        length = length > 15 ? 15 : length;
        Vector3[] copyList = new Vector3[length];
        for (int i = 0; i < length; i++)
        {
            copyList[i] = _pathList[_lastSuccessPosIndex + i];
        }
        // The returned duration covers one pass; with two loops the icon moves for twice as long.
        _moveTargetIcon.transform.DOLocalPath(copyList, duration).SetLoops(2, LoopType.Restart);
        _moveTargetIcon.transform.eulerAngles = new Vector3(0, 0, LineMoveTool.GetVector(_pathList[Mathf.Clamp(_lastSuccessPosIndex + 1, 0, _pathList.Count - 1)], _pathList[_lastSuccessPosIndex]));
        return duration;
    }

    //7.可终止描红引导
    public void StopGuide()
    {
        // Tweens are stopped without completing, so the icon stays wherever the guide left it.
        _moveTargetIcon.transform.DOKill(false);
    }

    #endregion

    void WriteCheck()
    {
        Vector3 touchPos = Vector3.zero;
        // touchPos stays at zero when the button is not held.
        if (Input.GetMouseButton(0))
        {
            // The first touch is read, or the mouse when there is no touch.
            touchPos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
        }

        if (!_isWritting)
        {
            //若初次描红，判定第一步是否从可描范围内开始，开始即进入正常描红状态
            if (Input.GetMouseButtonDown(0) && Vector2.Distance(touchPos, _pathInScreenList[_lastSuccessPosIndex]) < _touchMax)
            {
                StopGuide();
                if (_userStartWriteCallback != null)
                {
                    _userStartWriteCallback();
                }
                _isWritting = true;
                // Paints at the point itself and does not advance the index; the next frame's
                // regular check against the held touch advances it.
                WritePointSuccess(_pathInScreenList[_lastSuccessPosIndex]);
                // A stroke whose path has only one point is finished right at the press.
                if (_lastSuccessPosIndex >= _pathList.Count - 1)
                {
                    _isStrokeOver = true;
                    return;
                }
            }
        }
        else
        {
            if (Input.GetMouseButton(0))
            {
                #region 极快速描红处理，用插值点替代判定滑动
                // Runs only if the previous frame hit a point. It samples the line from the last
                // hit position to the current touch every 5 pixels, so a fast swipe can pass
                // several points in one frame. Example: 23 pixels gives (int)(4.6 + 0.5) = 5
                // samples, at offsets 0, 5, 10, 15 and 20.
                if (_currentTouchSuccess)
                {
                    Vector3 dif = (touchPos - _lastMousePos);
                    dif = dif.normalized;
                    int count = (int)(Vector3.Distance(touchPos, _lastMousePos) / 5f + 0.5f);
                    Vector3[] list = new Vector3[count];
                    for (int i = 0; i < count; i++)
                    {
                        list[i] = _lastMousePos + dif * 5f * i;
                    }
                    for (int i = 0; i < list.Length; i++)
                    {
                        // The direction test is computed from the real touch, not from the sample,
                        // and each success paints at touchPos, not at list[i].
                        bool isRightDir = LineMoveTool.VectorAngle(_pathInScreenList[_lastSuccessPosIndex] - _pathInScreenList[Mathf.Clamp(_lastSuccessPosIndex + 1, 0, _pathInScreenList.Length - 1)], new Vector2(_pathInScreenList[_lastSuccessPosIndex].x, _pathInScreenList[_lastSuccessPosIndex].y), touchPos, 90f);
                        if (Vector2.Distance(list[i], _pathInScreenList[_lastSuccessPosIndex]) <= _touchMax && isRightDir)
                        {
                            WritePointSuccess(touchPos);
                            _lastSuccessPosIndex += 1;
                            if (_lastSuccessPosIndex >= _pathList.Count - 1)
                            {
                                _isStrokeOver = true;
                                return;
                            }
                        }
                    }
                    // After the fast pass, a new regular hit is needed before sampling runs again;
                    // the regular check below still runs this frame.
                    _currentTouchSuccess = false;
                    _lastMousePos = touchPos;
                }
                #endregion
                // The regular check advances at most one point per frame.
                float distance = Vector2.Distance(touchPos, _pathInScreenList[_lastSuccessPosIndex]);
                bool isLegal = LineMoveTool.VectorAngle(_pathInScreenList[_lastSuccessPosIndex] - _pathInScreenList[Mathf.Clamp(_lastSuccessPosIndex + 1, 0, _pathInScreenList.Length - 1)], new Vector2(_pathInScreenList[_lastSuccessPosIndex].x, _pathInScreenList[_lastSuccessPosIndex].y), touchPos, 90f);
                //不可超出最小判定距离，且必须是可落笔位置
                if (distance < _touchMax && isLegal)
                {
                    WritePointSuccess(touchPos);
                    _lastSuccessPosIndex += 1;
                    _currentTouchSuccess = true;
                    _lastMousePos = touchPos;
                    // The stroke ends when the index reaches the last point, so the last point is
                    // never hit-tested itself.
                    if (_lastSuccessPosIndex >= _pathList.Count - 1)
                    {
                        _isStrokeOver = true;
                        return;
                    }
                }
            }
            //脱离点击==>直接进入错误重置状态
            if (Input.GetMouseButtonUp(0))
            {
                _isWritting = false;
                _currentTouchSuccess = false;
                // Without _allowUnfinish, releasing always costs the whole stroke: progress goes
                // back to point 0 and the fail path runs.
                if (!_allowUnfinish)
                {
                    _lastSuccessPosIndex = 0;
                    // The icon goes back to the start point.
                    WritePointFail(_pathList[0]);
                }
                else
                {
                    if (_userPauseWriteCallback != null)
                    {
                        _userPauseWriteCallback();
                    }
                }
            }
            //没有触点==>进入错误重置状态时，需预先将一些状态重置好
            if (_isWritting && Input.touchCount < 1 && !Input.GetMouseButton(0))
            {
                _isWritting = false;
                _lastSuccessPosIndex = 0;
                _currentTouchSuccess = false;
                WritePointFail(_pathList[0]);
                if (_userPauseWriteCallback != null)
                {
                    _userPauseWriteCallback();
                }
            }
        }
    }
    
    void WritePointSuccess(Vector3 touchPos)
    {
        // The angle is taken before the caller increments the index, so it points from the point
        // just hit toward the next one.
        Vector3 lastItemEular = new Vector3(0, 0, LineMoveTool.GetVector(_pathList[ Mathf.Clamp(_lastSuccessPosIndex + 1, 0, _pathList.Count - 1)], _pathList[_lastSuccessPosIndex]));
        Vector2 relativeTouchPos;
        //不使用用户的描点点位
        if (_dontUseUserTouchPos)
        {
            relativeTouchPos = _pathList[_lastSuccessPosIndex];
            _paintTool.DrawPoint(_pathInScreenList[_lastSuccessPosIndex]);
        }
        else
        {
            // Converts the screen touch into this RectTransform's local space for placing the
            // icon.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, touchPos, _camera, out relativeTouchPos);
            _paintTool.DrawPoint(touchPos);
        }
        //临摹文件资源的转方向
        _moveTargetIcon.transform.localPosition = relativeTouchPos;
        _moveTargetIcon.transform.localEulerAngles = lastItemEular;
        if (_writePointSuccessCallback != null)
        {
            _writePointSuccessCallback();
        }
    }

    void WritePointFail(Vector3 pos)
    {
        // Reads _pathList[1], so the path needs at least two points here.
        Vector3 itemEular = new Vector3(0, 0, LineMoveTool.GetVector(_pathList[1], _pathList[0]));
        // ErrorNum is kept on the letter and counts every reset during its strokes.
        _currentLetter.ErrorNum += 1;
        _moveTargetIcon.transform.localPosition = pos;
        _moveTargetIcon.transform.localEulerAngles = itemEular;
        // Clears what was painted on the canvas set for the current stroke.
        _paintTool.Clear();
        if (_writePointFailCallback != null)
        {
            _writePointFailCallback();
        }
    }

    void OnStrokeWriteDone()
    {
        _isWritting = false;
        _moveTargetIcon.SetActive(false);
        // The finished stroke's canvas is moved under StrokeEndLevel, so its paint stays visible
        // while the next stroke uses its own canvas.
        _currentLetter.StrokeItems[_strokeIndex].PaintCanvas.transform.SetParent(_currentLetter.StrokeEndLevel);
        if (_strokeIndex < _currentLetter.StrokeItems.Length - 1)
        {
            _strokeIndex += 1;
            // Because _isWritting was cleared, the player has to press again at the new stroke's
            // first point; the pause callback reports this break.
            InitStrokeState(_currentLetter.StrokeItems[_strokeIndex]);
            if (_userPauseWriteCallback != null)
            {
                _userPauseWriteCallback();
            }
        }
        else
        {
            OnWriteDone();
        }
    }

    void OnWriteDone()
    {
        // Clearing _isStart stops Update from checking input or strokes.
        _isStart = false;
        if (_writeDoneCallback != null)
        {
            _writeDoneCallback();
        }
    }

    [ContextMenu("自动描红")]
    public void AutoWrite()
    {
        // Also ignored while an auto-write is running, because the coroutine clears _handleAble
        // until it ends.
        if (!_handleAble) { return; }
        StopGuide();
        StartCoroutine(IE_AutoWrite());
    }

    IEnumerator IE_AutoWrite()
    {
        _handleAble = false;
        if (_userStartWriteCallback != null)
        {
            _userStartWriteCallback();
        }
        // Needs a letter from StartWrite. Stroke 0 uses the state already set and is drawn from
        // point 0, whatever the player had reached.
        for (int strokeIndex = 0; strokeIndex < _currentLetter.StrokeItems.Length; strokeIndex++)
        {
            if (strokeIndex != 0)
            {
                InitStrokeState(_currentLetter.StrokeItems[strokeIndex]);
                // Each step waits one fixed update, so the playback speed follows the physics time
                // step.
                yield return new WaitForFixedUpdate();
            }
            for (int j = 0; j < _pathList.Count; j++)
            {
                Vector3 itemEular = new Vector3(0, 0, LineMoveTool.GetVector(_pathList[Mathf.Clamp(j + 1, 0, _pathList.Count - 1)], _pathList[j]));
                _moveTargetIcon.transform.localEulerAngles = itemEular;
                _moveTargetIcon.transform.localPosition = _pathList[j];
                // Paints at the cached screen positions and includes the last point, which manual
                // writing never hit-tests.
                _paintTool.DrawPoint(_pathInScreenList[j]);
                if (_writePointSuccessCallback != null)
                {
                    _writePointSuccessCallback();
                }
                yield return new WaitForFixedUpdate();
            }
        }
        OnWriteDone();
        // The icon is hidden only after the frame ends, then input is enabled again.
        yield return new WaitForEndOfFrame();
        _moveTargetIcon.SetActive(false);
        _handleAble = true;
    }
}
