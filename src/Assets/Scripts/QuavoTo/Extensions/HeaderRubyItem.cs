/*
 * Header widget that shows the player's ruby count and opens the shop on its ruby tab. Init finds
 * the child text and button by name, resets the button's listeners and shows 0.
 * ExecuteAfterOneFrame writes the current count, and Update rewrites it whenever UserStatus.Ruby
 * differs from the cached value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuavoTo
{
    public class HeaderRubyItem : GNUIComponent
    {
        private const string NUM_TEXT = "NumText";
        private const string BTN_OPEN_SHOP = "BtnOpenShop";

        [SerializeField]
        private Text m_RubyNumText;
        [SerializeField]
        private Button btnOpenShop;
        
        /// <summary>
        /// Cached ruby count used by Update's change check. Its starting value of 0 matches the 0
        /// shown by Init, so a balance of 0 causes no rewrite.
        /// </summary>
        private int m_rubyNum;

        public override void Init()
        {
            base.Init();
            this.btnOpenShop = this.btnOpenShop ?? this.transform.Child<Button>(BTN_OPEN_SHOP);
            this.m_RubyNumText = this.m_RubyNumText ?? this.transform.Child<Text>(NUM_TEXT);
            this.btnOpenShop = this.btnOpenShop ?? this.transform.Child<Button>(BTN_OPEN_SHOP);

            // Clearing the listeners first stops repeated Init calls from stacking OnOpenShop
            // handlers.
            this.btnOpenShop.onClick.RemoveAllListeners();
            this.btnOpenShop.onClick.AddListener(OnOpenShop);

            SetRubyNum(0);
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus != null)
            {
                SetRubyNum(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby);
            }
        }

        public void SetRubyNum(int rubyNum)
        {
            if (this.m_RubyNumText)
            {
                m_RubyNumText.text = rubyNum.NumFormat();
            }
        }

        void Update()
        {
            // Nothing is shown or cached until UserDataManager has a UserStatus.
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus == null)
            {
                return;
            }

            if (m_rubyNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby)
            {
                this.m_rubyNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby;
                SetRubyNum(this.m_rubyNum);
            }
        }

        public void OnOpenShop()
        {
            var param = new Dictionary<string, object>();
            param.Add("tab", "ruby");
            GlobalSceneManager.ShowShop(param);
        }
    }
}
