// Stand-in for Unity's audio as data: AudioClip, AudioSource, AudioMixer, AudioMixerGroup (nothing is heard) (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] m_Data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0)
            {
                throw new ArgumentException("AudioClip.Create: bad length, channels or frequency");
            }
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }

        // Sample data, interleaved, allocated when first written or read (silence until written).
        private float[] Data()
        {
            // A clip read through FromFile also reads as silence here, because nothing is decoded;
            // Unity's GetData returns the decoded samples.
            return m_Data ?? (m_Data = new float[samples * channels]);
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples)
            {
                return false;
            }
            float[] all = Data();
            int start = offsetSamples * channels;
            Array.Copy(data, 0, all, start, Math.Min(data.Length, all.Length - start));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= Math.Max(1, samples))
            {
                return false;
            }
            float[] all = Data();
            int start = offsetSamples * channels;
            int n = Math.Min(data.Length, all.Length - start);
            Array.Copy(all, start, data, 0, n);
            Array.Clear(data, n, data.Length - n);
            return true;
        }

        // Length, channels and rate from a WAV (fmt/data chunks) or Ogg Vorbis (identification header, last
        // page's granule position) file; the sound itself is not decoded. Null for other formats.
        internal static AudioClip FromFile(string name, byte[] d)
        {
            if (d.Length > 12 && Tag(d, 0) == "RIFF" && Tag(d, 8) == "WAVE")
            {
                int channels = 0, rate = 0, bits = 16;
                for (int i = 12; i + 8 <= d.Length; i += 8 + BitConverter.ToInt32(d, i + 4) + (BitConverter.ToInt32(d, i + 4) & 1))
                {
                    if (Tag(d, i) == "fmt ")
                    {
                        channels = BitConverter.ToInt16(d, i + 10);
                        rate = BitConverter.ToInt32(d, i + 12);
                        bits = BitConverter.ToInt16(d, i + 22);
                    }
                    else if (Tag(d, i) == "data" && channels > 0 && rate > 0)
                    {
                        int bytes = Math.Min(BitConverter.ToInt32(d, i + 4), d.Length - i - 8);
                        return Create(name, bytes / (channels * Math.Max(1, bits / 8)), channels, rate, false);
                    }
                }
                return null;
            }
            if (d.Length > 58 && Tag(d, 0) == "OggS" && d[29] == 'v' && d[30] == 'o')
            {
                int channels = d[39];
                int rate = BitConverter.ToInt32(d, 40);
                long granule = 0;
                for (int i = d.Length - 27; i >= 0; i--)
                {
                    if (Tag(d, i) == "OggS")
                    {
                        granule = BitConverter.ToInt64(d, i + 6);
                        break;
                    }
                }
                return Create(name, (int)Math.Max(0, granule), Math.Max(1, channels), Math.Max(1, rate), false);
            }
            return null;
        }

        private static string Tag(byte[] d, int i)
        {
            return i + 4 <= d.Length ? System.Text.Encoding.ASCII.GetString(d, i, 4) : "";
        }
    }

    // Playing is a clock: time advances each frame and stops at the clip's end unless looping.
    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;
        private float m_Time;

        public AudioClip clip { get; set; }
        /// <summary>
        /// Any value is kept as given here; Unity clamps volume to the range 0 to 1.
        /// </summary>
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying { get { return m_Playing && clip != null; } }

        public float time
        {
            get { return m_Time; }
            set { m_Time = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f; }
        }

        public void Play()
        {
            m_Time = 0f;
            m_Playing = clip != null && enabled && gameObject.activeInHierarchy;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0f;
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            m_Playing = false;
        }

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            m_Time += Time.deltaTime;
            if (m_Time >= clip.length)
            {
                if (loop && clip.length > 0f)
                {
                    m_Time %= clip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal string path;
    }

    // Groups (paths such as Master/BGM) and exposed float parameters, read from a text asset: one group path
    // a line, or `name = value` for an exposed parameter.
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, float> m_Exposed = new Dictionary<string, float>();

        internal static AudioMixer FromText(string name, string text)
        {
            var mixer = new AudioMixer { name = name };
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    mixer.m_Exposed[line.Substring(0, eq).Trim()] = float.Parse(line.Substring(eq + 1).Trim(), CultureInfo.InvariantCulture);
                }
                else
                {
                    int slash = line.LastIndexOf('/');
                    mixer.m_Groups.Add(new AudioMixerGroup { name = line.Substring(slash + 1), path = line });
                }
            }
            return mixer;
        }

        // Groups whose path is subPath, ends with it, or lies under it; the closest matches first.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var exact = new List<AudioMixerGroup>();
            var under = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup g in m_Groups)
            {
                if (g.path == subPath || g.path.EndsWith("/" + subPath, StringComparison.Ordinal))
                {
                    exact.Add(g);
                }
                else if (g.path.StartsWith(subPath + "/", StringComparison.Ordinal) || g.path.Contains("/" + subPath + "/"))
                {
                    under.Add(g);
                }
            }
            exact.AddRange(under);
            return exact.ToArray();
        }

        public bool SetFloat(string name, float value)
        {
            if (!m_Exposed.ContainsKey(name))
            {
                return false;
            }
            m_Exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Exposed.TryGetValue(name, out value);
        }
    }
}
