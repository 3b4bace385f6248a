using System;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// A camera's rule (wipe) transition: over the given time Progress goes from 0 to 1, the threshold up to which
    /// the rule texture's pixels show the new picture; then the callback runs. Advances only while enabled.
    /// </summary>
    public class RuleFader : MonoBehaviour
    {
        float m_time;
        float m_elapsed;
        Action m_done;

        public Texture Rule { get; private set; }
        public float Progress { get; private set; } = 1f;

        public void Fade(Texture rule, float time, Action done)
        {
            Rule = rule;
            m_time = time;
            m_elapsed = 0f;
            m_done = done;
            Progress = 0f;
        }

        void Update()
        {
            if (Progress >= 1f)
                return;
            m_elapsed += Time.deltaTime;
            Progress = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
            if (Progress >= 1f)
            {
                Action done = m_done;
                m_done = null;
                if (done != null)
                    done();
            }
        }
    }
}
