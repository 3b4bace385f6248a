// Stand-in for Unity's UnityEngine.Video: VideoClip and VideoPlayer as a clock (nothing is shown) (Unity is not on this machine).
using System;

namespace UnityEngine.Video
{
    /// <summary>
    /// VideoPlayer only counts time: while playing, Update adds Time.deltaTime and stops at the
    /// clip's length. Render mode, aspect ratio and audio output mode are only stored and change
    /// nothing, unlike Unity.
    /// </summary>
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

    public sealed class VideoClip : Object
    {
        public double length { get; private set; }

        // The length from an MP4/MOV movie header (moov/mvhd: time scale and duration); 0 when there is none.
        internal static VideoClip FromFile(string name, byte[] d)
        {
            var clip = new VideoClip { name = name };
            for (int i = 4; i + 24 < d.Length; i++)
            {
                if (d[i] == 'm' && d[i + 1] == 'v' && d[i + 2] == 'h' && d[i + 3] == 'd')
                {
                    bool wide = d[i + 4] == 1;
                    long scale = BigEndian(d, i + (wide ? 24 : 16), 4);
                    long duration = BigEndian(d, i + (wide ? 28 : 20), wide ? 8 : 4);
                    clip.length = scale > 0 ? (double)duration / scale : 0.0;
                    break;
                }
            }
            return clip;
        }

        private static long BigEndian(byte[] d, int i, int n)
        {
            long v = 0;
            for (int k = 0; k < n && i + k < d.Length; k++)
            {
                v = (v << 8) | d[i + k];
            }
            return v;
        }
    }

    // Plays for its clip's length (from enabling, with playOnAwake), then raises loopPointReached.
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private bool m_Playing;
        private AudioSource m_AudioSource;

        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public double time { get; set; }

        public bool isPlaying { get { return m_Playing; } }

        /// <summary>
        /// trackIndex is ignored and the source is only kept, so no sound plays, unlike Unity,
        /// which routes that audio track to the source.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            m_AudioSource = source;
        }

        public void Play()
        {
            if (clip == null || !enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
            time = 0.0;
        }

        private void OnEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            if (!m_Playing)
            {
                return;
            }
            time += Time.deltaTime;
            // This stub has no isLooping, so playback always stops at the end, where Unity can
            // loop. time goes back to 0 before loopPointReached is raised.
            if (time >= clip.length)
            {
                time = 0.0;
                m_Playing = false;
                if (loopPointReached != null)
                {
                    loopPointReached(this);
                }
            }
        }
    }
}
