// Stand-in for Unity's animation objects as data: Animator, Animation, AnimationClip (nothing moves) (Unity is not on this machine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        private readonly Dictionary<string, AnimationCurve> m_Curves = new Dictionary<string, AnimationCurve>();

        // Curves by "path|type|property"; setting null removes one.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            string key = relativePath + "|" + type.Name + "|" + propertyName;
            if (curve == null)
            {
                m_Curves.Remove(key);
            }
            else
            {
                m_Curves[key] = curve;
            }
        }

        // The time of the last key of any curve.
        public float length
        {
            get
            {
                float end = 0f;
                foreach (AnimationCurve c in m_Curves.Values)
                {
                    if (c.length > 0)
                    {
                        end = Math.Max(end, c[c.length - 1].time);
                    }
                }
                return end;
            }
        }
    }

    // Plays its clip (from enabling, as playAutomatically does) for the clip's length.
    public sealed class Animation : Behaviour
    {
        private bool m_Playing;
        private float m_Time;

        public AnimationClip clip { get; set; }

        public bool isPlaying { get { return m_Playing; } }

        public bool Play()
        {
            m_Time = 0f;
            m_Playing = clip != null && enabled && gameObject.activeInHierarchy;
            return m_Playing;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0f;
        }

        private void OnEnable()
        {
            if (clip != null)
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
            m_Time += Time.deltaTime;
            if (m_Time >= clip.length)
            {
                Stop();
            }
        }
    }

    // The state machine is not run: parameters are kept, as the controller would read them.
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private readonly HashSet<string> m_Triggers = new HashSet<string>();

        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(name, out v) && v; }
        public void SetTrigger(string name) { m_Triggers.Add(name); }
        public void ResetTrigger(string name) { m_Triggers.Remove(name); }
    }
}
