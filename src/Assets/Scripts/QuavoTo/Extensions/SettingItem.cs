/*
 * A settings row that shows a title and runs an action, both taken from Data. onClick does nothing
 * until ExecuteAfterOneFrame has stored an action.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class SettingItem : GNUIComponent
    {
        [SerializeField]
        private Text m_Title;

        private System.Action m_OnClick;

        public void onClick()
        {
            if(this.m_OnClick != null)
            {
                m_OnClick();
            }
        }

        public override void Init()
        {
            base.Init();
            SetTitle("");
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            // The old action is dropped first, and a new one is taken only when both "OnClick" and
            // "title" are present.
            m_OnClick = null;
            if (this.Data != null && this.Data.ContainsKey("OnClick") && this.Data.ContainsKey("title"))
            {
                this.m_OnClick = (System.Action)this.Data["OnClick"];
                var title = (string)this.Data["title"];
                this.SetTitle(title);
            }
        }

        public void SetTitle(string title)
        {
            if (this.m_Title)
            {
                m_Title.text = title;
            }
        }
    }
}
