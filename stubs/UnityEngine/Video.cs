// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer as state. Prepare completes on the next frame;
// a video "plays" for 3 s of game time and then raises loopPointReached. Nothing is decoded or shown.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url,
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
    }

    public class VideoClip : Object
    {
    }

    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private const float Length = 3f;
        private bool m_Preparing;
        private float[] m_Volumes = { 1f };

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public Camera targetCamera { get; set; }
        /// <summary>
        /// Unity's VideoPlayer starts with no target texture; this stub starts with a 1920x1080
        /// one.
        /// </summary>
        public RenderTexture targetTexture { get; set; } = new RenderTexture(1920, 1080, 0);
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public bool canSetDirectAudioVolume
        {
            get { return true; }
        }

        /// <summary>
        /// Fixed at 30 fps and 90 frames once prepared, where Unity reports the source's own
        /// values.
        /// </summary>
        public float frameRate
        {
            get { return isPrepared ? 30f : 0f; }
        }

        public ulong frameCount
        {
            get { return isPrepared ? (ulong)(Length * 30) : 0; }
        }

        public ushort audioTrackCount
        {
            get { return (ushort)(isPrepared ? 1 : 0); }
        }

        public void Prepare()
        {
            m_Preparing = true;
        }

        public void Play()
        {
            if (!isPrepared)
            {
                Prepare();
            }
            isPlaying = true;
            started?.Invoke(this);
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        /// <summary>
        /// One volume is shared by all tracks, and trackIndex is ignored, unlike Unity's per-track
        /// volumes.
        /// </summary>
        public float GetDirectAudioVolume(ushort trackIndex)
        {
            return m_Volumes[0];
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            m_Volumes[0] = volume;
        }

        /// <summary>
        /// This does nothing here, where Unity sends the track's audio to the given AudioSource.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
        }

        private void Update()
        {
            if (m_Preparing)
            {
                m_Preparing = false;
                if (source == VideoSource.Url && string.IsNullOrEmpty(url) || source == VideoSource.VideoClip && clip == null)
                {
                    errorReceived?.Invoke(this, "no video to prepare");
                    return;
                }
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            else if (isPlaying)
            {
                time += Time.deltaTime;
                if (time >= Length)
                {
                    time = 0;
                    isPlaying = false;
                    loopPointReached?.Invoke(this);
                }
            }
        }
    }
}
