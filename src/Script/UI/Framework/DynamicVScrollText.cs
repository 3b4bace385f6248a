using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>A vertical scroll view showing a text one line an item, each a copy of itemPrototype.</summary>
    public class DynamicVScrollText : MonoBehaviour
    {
        /// <summary>The line every item copies (a property: it is set by the code that adds the view).</summary>
        public RectTransform itemPrototype { get; set; }

        /// <summary>Called when the screen's size changes while the view is shown.</summary>
        public Action windowResizeEvent;

        private readonly List<DynamicScrollTextItem> m_items = new List<DynamicScrollTextItem>();
        private int m_width;
        private int m_height;

        private Transform Content
        {
            get
            {
                ScrollRect scroll = GetComponent<ScrollRect>();
                // Falls back to this transform when there is no ScrollRect or it has no content.
                return scroll != null && scroll.content != null ? scroll.content : transform;
            }
        }

        public void Load(string text)
        {
            foreach (DynamicScrollTextItem item in m_items)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            m_items.Clear();
            if (itemPrototype == null)
            {
                // With no prototype, Load only clears.
                return;
            }
            // Hidden so the prototype itself never shows as a line.
            itemPrototype.gameObject.SetActive(false);
            DynamicScrollTextItem proto = itemPrototype.GetComponent<DynamicScrollTextItem>();
            // The line's name lets each copy find its own Text rather than the prototype's.
            string lineName = proto != null && proto.line != null ? proto.line.name : null;
            // Windows line endings are normalised; null text counts as empty.
            string[] lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                // A trailing newline adds no empty last item, so "a\nb\n" gives 2 items; an empty
                // text still gives one.
                if (i == lines.Length - 1 && lines[i].Length == 0 && i > 0)
                {
                    break;
                }
                RectTransform copy = Instantiate(itemPrototype, Content);
                copy.name = "Line" + (i + 1);
                DynamicScrollTextItem item = copy.GetComponent<DynamicScrollTextItem>();
                if (item == null)
                {
                    // Copies of a prototype without the component get one.
                    item = copy.gameObject.AddComponent<DynamicScrollTextItem>();
                }
                // The copy's own line: the object named as the prototype's line (or its first Text).
                item.line = lineName != null ? copy.Child<Text>(lineName, true) : copy.GetComponentInChildren<Text>(true);
                if (item.line != null)
                {
                    item.line.text = lines[i];
                }
                copy.gameObject.SetActive(true);
                m_items.Add(item);
            }
        }

        void OnEnable()
        {
            // Resets the baseline so a size change while disabled is not reported.
            m_width = Screen.width;
            m_height = Screen.height;
        }

        void Update()
        {
            // Fires once per change, then adopts the new size.
            if (m_width != Screen.width || m_height != Screen.height)
            {
                m_width = Screen.width;
                m_height = Screen.height;
                windowResizeEvent?.Invoke();
            }
        }
    }

    /// <summary>One line of a DynamicVScrollText.</summary>
    public class DynamicScrollTextItem : MonoBehaviour
    {
        public Text line { get; set; }
    }
}
