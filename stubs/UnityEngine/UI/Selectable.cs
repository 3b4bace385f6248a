// Stand-in for Unity's uGUI controls: Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar, InputField, Dropdown, ScrollRect (Unity is not on this machine).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's Selectable also drives colour, sprite or animation transitions and keyboard
    /// navigation; this one keeps only the interactable flag and the target graphic.
    /// </summary>
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Graphic targetGraphic
        {
            // Unity returns only the assigned graphic, filled in by the editor's Reset; this
            // getter falls back to a Graphic on the same object and keeps it.
            get { return m_TargetGraphic != null ? m_TargetGraphic : (m_TargetGraphic = GetComponent<Graphic>()); }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        // As Unity: interactable, and every CanvasGroup above (up to one that ignores its parents) allows it.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        /// <summary>
        /// Unity fades this graphic in or out as isOn changes; here it is never touched.
        /// </summary>
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (m_Group != null && m_IsOn && IsActive())
                {
                    m_Group.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value); }
        }

        // Unity's Toggle.Set: a group keeps one on (unless it allows none) and turns the others off.
        private void Set(bool value)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
            }
            onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        // A view cannot point a toggle at its parent: the group takes the toggles below it that have none.
        protected override void Awake()
        {
            base.Awake();
            foreach (Toggle t in GetComponentsInChildren<Toggle>(true))
            {
                if (t.group == null)
                {
                    t.group = this;
                }
            }
        }

        // The members: toggles under this group's root whose group is this one.
        private IEnumerable<Toggle> Members()
        {
            foreach (Toggle t in transform.root.GetComponentsInChildren<Toggle>(true))
            {
                if (t.group == this)
                {
                    yield return t;
                }
            }
        }

        /// <summary>
        /// Unity throws when the toggle is not registered with the group; this one doesn't check
        /// and turns off every member but the given one.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in Members())
            {
                if (t != toggle)
                {
                    t.isOn = false;
                }
            }
        }

        public bool AnyTogglesOn()
        {
            foreach (Toggle t in Members())
            {
                if (t.isOn)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        /// <summary>
        /// Unity also rounds when wholeNumbers is set and moves the fill and handle; neither exists
        /// here.
        /// </summary>
        private void Set(float input)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;
        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value != v)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        /// <summary>
        /// Unity also strips null characters and applies the line type, character limit and
        /// validation before storing; here the value is kept as given.
        /// </summary>
        private void SetText(string value)
        {
            value = value ?? "";
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            UpdateLabel();
            onValueChanged.Invoke(m_Text);
        }

        // The shown text and the placeholder, shown only while the field is empty.
        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }
    }

    /// <summary>
    /// Unity's Dropdown opens a list of its options when clicked; this one has no list and changes
    /// only through value.
    /// </summary>
    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }

        public class OptionData
        {
            public string text;

            public OptionData(string text) { this.text = text; }
        }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private int m_Value;
        private List<OptionData> m_Options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        // As Unity: unchanged or without options, nothing; else clamped to the options, shown, announced.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
            }
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
            set { m_Viewport = value; }
        }

        // How far the content has moved past the viewport, 0..1 on each axis: x from the left edge,
        // y from the bottom (content anchored at the viewport's top left, as Unity's defaults are).
        public Vector2 normalizedPosition
        {
            get
            {
                if (m_Content == null || viewport == null)
                {
                    return Vector2.zero;
                }
                Vector2 hidden = Hidden();
                Vector2 p = m_Content.anchoredPosition;
                return new Vector2(
                    hidden.x > 0f ? Mathf.Clamp01(-p.x / hidden.x) : 0f,
                    hidden.y > 0f ? Mathf.Clamp01(1f - p.y / hidden.y) : 1f);
            }
            set
            {
                if (m_Content == null || viewport == null)
                {
                    return;
                }
                Vector2 hidden = Hidden();
                SetContentPosition(new Vector2(-value.x * hidden.x, (1f - value.y) * hidden.y));
            }
        }

        private Vector2 Hidden()
        {
            return new Vector2(
                Math.Max(0f, m_Content.rect.width - viewport.rect.width),
                Math.Max(0f, m_Content.rect.height - viewport.rect.height));
        }

        private void SetContentPosition(Vector2 position)
        {
            if (m_Content.anchoredPosition != position)
            {
                m_Content.anchoredPosition = position;
                onValueChanged.Invoke(normalizedPosition);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        /// <summary>
        /// Unity ignores drags by other than the left button and by default lets the content
        /// overshoot elastically; here any drag adds its delta, clamped to the hidden range.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Content == null || !IsActive())
            {
                return;
            }
            Vector2 p = m_Content.anchoredPosition;
            Vector2 hidden = Hidden();
            SetContentPosition(new Vector2(
                Mathf.Clamp(p.x + eventData.delta.x, -hidden.x, 0f),
                Mathf.Clamp(p.y + eventData.delta.y, 0f, hidden.y)));
        }
    }
}
