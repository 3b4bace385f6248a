/*
 * Displays one line of game history from the "text" entry in Data, and resizes the label and this
 * item to fit the text's preferred height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public  class GameHistoryItem : GNUIComponent
    {
        [SerializeField]
        private GameObject m_Wrap;
        [SerializeField]
        private Text m_Text;

        public override void Init()
        {
            base.Init();
            this.m_Text.SetText("");
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            RectTransform wrapper = this.m_Wrap.gameObject.GetComponent<RectTransform>();
            // The label's size is set from the wrapper rect, with the height as the x value and
            // the width as the y value, before the text is assigned.
            this.m_Text.gameObject.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(wrapper.rect.height, wrapper.rect.width);
            if(this.Data != null && this.Data.ContainsKey("text"))
            {
                var str = (string)this.Data["text"];
                this.m_Text.SetText(str);
                this.GetComponent<RectTransform>().sizeDelta = new Vector2(m_Text.preferredHeight, m_Text.rectTransform.sizeDelta.x);
                this.m_Text.rectTransform.sizeDelta = new Vector2(m_Text.rectTransform.sizeDelta.x, this.m_Text.preferredHeight);
            }
        }
    }
}
