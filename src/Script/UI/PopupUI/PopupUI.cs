/*
 * Shows a one-message popup in one of two layouts: a confirm layout with only an OK action, or a
 * message layout with OK and cancel actions. The message from Data["message"] is written to the
 * text fields of both layouts, and the stored callbacks run when the popup finishes in OnFinal.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuavoTo
{
    public class PopupUI : GNUIModal
    {
        [SerializeField] private Text m_message;
        [SerializeField] private Text m_confirmMessage;
        protected System.Action m_okCB;
        protected System.Action m_cancelCB;
        [SerializeField] private GameObject ConfirmWrap;
        [SerializeField] private GameObject MessageWrap;

        public override void Init()
        {
            base.Init();

            if (Data != null && Data.ContainsKey("message"))
            {
                string message = (string)Data["message"];
                SetMessage(message);
            }
        }

        /// <summary>
        /// The confirm layout clears any earlier cancel callback, so only okCB can run.
        /// </summary>
        public void ConfigureConfirm(System.Action okCB = null)
        {
            this.m_okCB = okCB;
            this.m_cancelCB = null;
            ConfirmWrap.SetActive(true);
            MessageWrap.SetActive(false);
        }

        public void ConfigureMessage(System.Action okCB = null,System.Action cancelCB = null)
        {
            this.m_okCB = okCB;
            this.m_cancelCB = cancelCB;
            ConfirmWrap.SetActive(false);
            MessageWrap.SetActive(true);
        }

        private void SetMessage(string message)
        {
            m_message.text = message;
            m_confirmMessage.text = message;
        }

        void Update()
        {

        }

        /// <summary>
        /// Runs every callback still stored, ok first. OnOk clears cancel and OnCancel clears ok,
        /// so a button press leaves only one; if the popup finishes without either button, both
        /// run.
        /// </summary>
        public override void OnFinal()
        {
            if (this.m_okCB != null)
            {
                this.m_okCB();
            }

            if (this.m_cancelCB != null)
            {
                this.m_cancelCB();
            }

            base.OnFinal();
        }

        public void OnOk()
        {
            this.m_cancelCB = null;
            Hide();
        }

        public void OnCancel()
        {
            this.m_okCB = null;
            Hide();
        }


    }

}
