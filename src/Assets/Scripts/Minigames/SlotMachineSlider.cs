using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo.Minigames
{
    /// <summary>
    /// One reel of the slot machine: a strip of icons (SlotMachine adds them shuffled, then its first three again so
    /// the three-row window wraps), scrolled in icon units. GoToTex spins the reel and stops it with the named icon in
    /// the middle row; running is true meanwhile. A tap sets pushed, which cuts the full-speed spin short.
    /// </summary>
    public class SlotMachineSlider : MonoBehaviour
    {
        public float speed = 12f;
        public float spinTime = 1.5f;

        readonly List<Texture2D> m_icons = new List<Texture2D>();
        int m_count;
        float m_pos;

        public bool running { get; private set; }
        public bool pushed { get; set; }

        public void ClearIcons()
        {
            StopAllCoroutines();
            m_icons.Clear();
            m_count = 0;
            m_pos = 0f;
            running = false;
        }

        public void AddIcon(Texture2D tex)
        {
            m_icons.Add(tex);
        }

        /// <summary>Positions of the window's top row: the strip without its three repeated icons.</summary>
        public void RefreshMinMaxVals()
        {
            // Fewer than four icons gives 0 positions, and then GoToTex does nothing.
            m_count = Mathf.Max(0, m_icons.Count - 3);
            m_pos = m_count > 0 ? Mathf.Repeat(m_pos, m_count) : 0f;
        }

        public void SetRandomSlot()
        {
            m_pos = m_count > 0 ? UnityEngine.Random.Range(0, m_count) : 0f;
        }

        public void GoToTex(string texName)
        {
            if (m_count == 0)
                return;
            int index = m_icons.FindIndex(0, m_count, t => t != null && t.name == texName);
            // The target is the top-row position one before the icon, so the icon lands in the
            // middle row, e.g. index 0 with 10 positions gives 9. An unknown name stops on a
            // random position.
            int target = index < 0 ? UnityEngine.Random.Range(0, m_count) : (index - 1 + m_count) % m_count;
            StopAllCoroutines();
            pushed = false;
            running = true;
            StartCoroutine(Spin(target));
        }

        IEnumerator Spin(int target)
        {
            // A tap only ends the full-speed phase. The slow-down below still runs to the target.
            for (float t = 0f; t < spinTime && !pushed; t += Time.deltaTime)
            {
                m_pos = Mathf.Repeat(m_pos + speed * Time.deltaTime, m_count);
                yield return null;
            }
            // ease out from full speed to rest on the target: pos = start + dist * (1 - (1 - k)^2)
            float start = m_pos;
            float dist = Mathf.Repeat(target - start, m_count);
            // The reel always travels at least one icon, e.g. a 0.3 gap with 10 positions becomes
            // 10.3.
            if (dist < 1f)
                dist += m_count;
            // The curve's starting rate is 2 * dist / duration, so this duration makes it start at
            // exactly speed. For example, dist 10 at speed 12 gives about 1.67 s.
            float duration = 2f * dist / speed;
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                float k = t / duration;
                m_pos = Mathf.Repeat(start + dist * k * (2f - k), m_count);
                yield return null;
            }
            // Snaps exactly onto the target, because the last frame of the loop stops short of k =
            // 1.
            m_pos = target;
            running = false;
        }
    }
}
