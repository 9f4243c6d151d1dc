/*
 * Drives a VideoPlayer on the same object: it prepares a clip or a URL, plays, pauses and seeks,
 * and relays the player's prepared, started and finished events to registered callbacks. Player
 * events and rest broadcasts are attached in OnEnable and detached in OnDisable, so a disabled
 * controller reacts to none of them. Playback pauses when the app loses focus or is paused, and
 * when a rest starts. It resumes later only if this controller was the one that paused it.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer), typeof(AudioSource))]
public class VideoController : MonoBehaviour
{
    [SerializeField]
    private VideoPlayer _videoPlayer;
    [SerializeField]
    private AudioSource _audioSource;

    [SerializeField]
    private RawImage _rawImg;

    private Callback _onPrepared;
    private Callback _onStarted;
    private Callback _onFinished;

    // 由于目前VedioPlayer的finished是在倒数第二帧完成时调用，所以使用一个标记控制只回调一次
    private bool _isOnFinished;
    private float _duration;

    // 手机切后台未暂停视频播放
    private bool _needRestoreAfterGameRest;
    private bool _needRestoreOnFocus;

    #region 属性

    public float Duration {
        get {
            // Before frame info is available, the last computed value is returned, which stays 0
            // until a prepared video has been read here once.
            if (_videoPlayer.frameCount == 0 || _videoPlayer.frameRate == 0) {
                return _duration;
            } else {
                // The division is done in floating point, so fractional frame rates and
                // lengths are kept. For example, 750 frames at 29.97 fps gives about 25.03 s.
                _duration = _videoPlayer.frameCount / _videoPlayer.frameRate;
            }

            return _duration;
        }
    }

    public float Volume {
        get {
            if (_audioSource == null) {
                return _videoPlayer.GetDirectAudioVolume(VideoAudioTrack.DEFAULT_TRACK_INDEX);
            } else {
                return _audioSource.volume;
            }
        }
        set {
            if (_audioSource == null) {
                _videoPlayer.SetDirectAudioVolume(VideoAudioTrack.DEFAULT_TRACK_INDEX, value);
            } else {
                _audioSource.volume = value;
            }
        }
    }

    public ulong Time {
        // The cast drops the fraction, so 12.9 seconds reads as 12.
        get { return (ulong)_videoPlayer.time; }
    }

    public bool IsPrepared {
        get { return _videoPlayer.isPrepared; }
    }

    public bool IsPlaying {
        get { return _videoPlayer.isPlaying; }
    }

    #endregion

    #region 播放控制

    // 准备播放片段
    public void Prepare(VideoClip clip) {
        _videoPlayer.source = VideoSource.VideoClip;

        _videoPlayer.clip = clip;
        _videoPlayer.Prepare();
    }

    // string url, bool isInside
    public void Prepare(string url, bool isInside, bool isNet = false) {
        if (string.IsNullOrEmpty(url)) {
            Debug.LogError("视频地址为空");
            return;
        }

        // A network URL is used as given. A local path is joined to StreamingAssets or to the
        // persistent data folder, and only the persistent path is checked for existence.
        if (!isNet) {
            if (isInside) {
                url = Path.Combine(Application.streamingAssetsPath, url);
            } else {
                url = Path.Combine(Application.persistentDataPath, url);
                if (!File.Exists(url)) {
                    Debug.LogError("视频不存在：" + url);
                    return;
                }
            }
        }
        _videoPlayer.source = VideoSource.Url;
        _videoPlayer.url = url;
        _videoPlayer.Prepare();
    }
    // 播放视频
    public void Play() {
        _videoPlayer.Play();
    }

    // 暂停视频
    public void Pause() {
        _videoPlayer.Pause();
    }

    public void Seek(float time) {
        // The clamp reads the Duration property, which refreshes the cached value once frame
        // info exists.
        time = Mathf.Clamp(time, 0, Duration);
        // With Duration still 0 before frame info exists, a seek to 10 clamps to 0 and playback is
        // set to the start.
        _videoPlayer.time = time;
    }

    #endregion

    #region 回调注册

    public void AddOnPreparedCallback(Callback onPrepared) {
        // Assigning when empty and combining otherwise have the same effect; a handler added twice
        // runs twice.
        if (_onPrepared == null) {
            _onPrepared = onPrepared;
        } else {
            _onPrepared += onPrepared;
        }
    }

    public void RemoveOnPreparedCallback(Callback onPrepared) {
        if (_onPrepared != null) {
            _onPrepared -= onPrepared;
        }
    }

    public void AddOnStartedCallback(Callback onStarted) {
        if (_onStarted == null) {
            _onStarted = onStarted;
        } else {
            _onStarted += onStarted;
        }
    }

    public void RemoveOnStartedCallback(Callback onStarted) {
        if (_onStarted != null) {
            _onStarted -= onStarted;
        }
    }

    public void AddOnFinishedCallback(Callback onFinished) {
        if (_onFinished == null) {
            _onFinished = onFinished;
        } else {
            _onFinished += onFinished;
        }
    }

    public void RemoveOnFinishedCallback(Callback onFinished) {
        if (_onFinished != null) {
            _onFinished -= onFinished;
        }
    }

    #endregion

    /// <summary>
    /// 重置状态
    /// </summary>
    public void Reset() {
        _isOnFinished = false;
    }

    #region 生命周期方法

    private void Awake() {
        // Awake runs before the first OnEnable, so the player and audio source are resolved by the
        // time AddListener attaches events.
        Init();
    }

    private void OnDestroy() {
        if (_videoPlayer.isPlaying) {
            _videoPlayer.Stop();
        }
    }

    private void OnEnable() {
        AddListener();
    }

    private void OnDisable() {
        RemoveListener();
    }

    #endregion

    private void OnApplicationFocus(bool isFocus) {
        Debug.Log("onApplicationFocus=" + isFocus);
        if (isFocus) {
            // Focus and pause share one flag. Losing focus and then pausing pauses once, and
            // whichever of regaining focus or unpausing comes first resumes and clears the flag,
            // so the other does not call Play again.
            if (_videoPlayer != null && _needRestoreOnFocus) {
                _needRestoreOnFocus = false;
                Play();
            }
        } else {
            if (_videoPlayer != null && _videoPlayer.isPlaying) {
                _needRestoreOnFocus = true; 
                Pause();
            }
        }
    }

    private void OnApplicationPause(bool isPause) {
        Debug.Log("onApplicationPause=" + isPause);
        if (!isPause) {
            if (_videoPlayer != null && _needRestoreOnFocus) {
                _needRestoreOnFocus = false;
                Play();
            }
        } else {
            if (_videoPlayer != null && _videoPlayer.isPlaying) {
                _needRestoreOnFocus = true;
                Pause();
            }
        }
    }

    private void Init() {
        if (_videoPlayer == null) {
            _videoPlayer = gameObject.GetComponent<VideoPlayer>();
        }

        if (_audioSource == null) {
            _audioSource = gameObject.GetComponent<AudioSource>();
        }
        _audioSource.playOnAwake = false;

        _videoPlayer.targetCamera = GameController.Instance.GameSceneCamera;
        _videoPlayer.playOnAwake = false;
        // The RawImage takes the player's target texture as it is at Awake; a texture assigned to
        // the player later is not picked up here.
        _rawImg.texture = _videoPlayer.targetTexture;
    }

    private void OnPrepared(VideoPlayer player) {
        Debug.Log("视频准备就绪");
        SetupAudio();

        _onPrepared?.Invoke();
    }

    private void OnStarted(VideoPlayer player) {
        _onStarted?.Invoke();
    }

    private void OnFinished(VideoPlayer player) {
        // The flag stays true until Reset is called, so replaying needs Reset before the finish
        // callbacks can fire again.
        if (_isOnFinished) {
            return;
        }
        _isOnFinished = true;
        _onFinished?.Invoke();
    }

    private void OnError(VideoPlayer source, string message) {
        // Errors are only logged and no callback is invoked, so finished listeners are not told of
        // a failed video.
        Debug.LogError("视频播放错误：" + message);
    }

    private void SetupAudio() {
        // Videos without audio tracks leave the output settings untouched.
        if (_videoPlayer.audioTrackCount <= 0) {
            return;
        }

        // Direct output is used only when there is no AudioSource and the platform supports it;
        // otherwise the default track is routed to the AudioSource, which Volume also reads and
        // writes.
        if (_audioSource == null && _videoPlayer.canSetDirectAudioVolume) {
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
        } else {
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            _videoPlayer.SetTargetAudioSource(VideoAudioTrack.DEFAULT_TRACK_INDEX, _audioSource);
        }

        // Only the default track is controlled and enabled; any other tracks are not set up.
        _videoPlayer.controlledAudioTrackCount = 1;
        _videoPlayer.EnableAudioTrack(VideoAudioTrack.DEFAULT_TRACK_INDEX, true);
    }

    private void AddListener() {
        if (_videoPlayer == null)
        {
            return;
        }
        _videoPlayer.prepareCompleted += OnPrepared;
        _videoPlayer.started += OnStarted;
        _videoPlayer.loopPointReached += OnFinished;
        _videoPlayer.errorReceived += OnError;

        UnityFramework.BroadcastManager.AddListener(BroadcastEvent.EVT_GAME_REST, this.OnGameRest);
        UnityFramework.BroadcastManager.AddListener(BroadcastEvent.EVT_REST_UI_CLOSE, this.OnGameRestOver);
    }

    private void RemoveListener() {
        if (_videoPlayer == null)
        {
            return;
        }
        _videoPlayer.prepareCompleted -= OnPrepared;
        _videoPlayer.started -= OnStarted;
        _videoPlayer.loopPointReached -= OnFinished;
        _videoPlayer.errorReceived -= OnError;

        UnityFramework.BroadcastManager.RemoveListener(BroadcastEvent.EVT_GAME_REST, this.OnGameRest);
        UnityFramework.BroadcastManager.RemoveListener(BroadcastEvent.EVT_REST_UI_CLOSE, this.OnGameRestOver);
    }

    private void OnGameRest() {
        if (_videoPlayer != null && _videoPlayer.isPlaying) {
            // This flag is kept separate from the focus flag. A rest ending therefore does not
            // resume a video paused by losing focus, and regaining focus does not resume one
            // paused by a rest.
            _needRestoreAfterGameRest = true;
            Pause();
        }
    }

    private void OnGameRestOver() {
        // GameRest also uses EVT_REST_UI_CLOSE to restart its count, so the video resumes when the
        // Rest UI closes.
        if (_videoPlayer != null && this._needRestoreAfterGameRest) {
            this._needRestoreAfterGameRest = false;
            this.Play();
        }
    }
}
