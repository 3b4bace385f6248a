/*
 * Builds the settings modal as a vertical list of rows under m_Content. Init destroys rows left
 * from a previous showing, and ExecuteAfterOneFrame fills the list again. Each row is either a
 * separator prefab or a UI item loaded with a title and a click callback. Every object created is
 * recorded in m_SettingObjList, so ClearObjects removes exactly what this modal added. Rows open
 * other modals or external pages, and in debug builds one row opens the debug modal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using QuavoTo;

namespace QuavoTo {
    public class ModalSetting : GNUIModal {
        [SerializeField] private Transform m_Content;
        /// <summary>
        /// Holds every row and separator this modal instantiated. ClearObjects destroys only these,
        /// so other children of m_Content are left in place.
        /// </summary>
        private List<GameObject> m_SettingObjList = new List<GameObject>();

        public override void Init()
        {
            base.Init();
            // Clearing here, before LoadItems runs a frame later, stops a reused modal from
            // showing the previous rows a second time.
            ClearObjects();
        }
        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            LoadItems();
        }

        private void ClearObjects()
        {
            foreach (GameObject obj in m_SettingObjList)
            {
                Destroy(obj);
            }
            m_SettingObjList.Clear();
        }
        private void LoadItems(bool debugOpts = false)
        {

            AddSettingItem(MasterDataManager.Instance.I18N("USER_SETTING_TITLE"), "Items/SettingItems/UserSettingItem", () =>
            {
                UIManager.ShowModal(ModalName.MODAL_USER_SETTING);
            });
            // The language row is added only when more than one language can be chosen. With a
            // single language the list goes straight from the user row to the separator below.
            if (MasterDataManager.Instance.LanguageList.Count > 1)
            {
                AddLine();
                // The title is localised with the user's current LanguageId passed to I18N as an
                // extra argument.
                AddSettingItem(MasterDataManager.Instance.I18N("SETTING_LANGUAGE", UserDataManager.Instance.UserStatus.LanguageId), "Items/SettingItems/LanguageItem", () =>
                {
                    UIManager.ShowModal(ModalName.MODAL_LANGUAGE);
                });
            }


            AddLine();
            AddSettingItem("Facebook", "Items/SettingItems/FacebookItem", () => { Application.OpenURL("https://www.facebook.com/examplestudio"); });
            AddLine();
            AddSettingItem("Instagram", "Items/SettingItems/InstagramItem", () => { Application.OpenURL("https://www.instagram.com/examplestudio"); });
            AddLine();
            AddSettingItem(MasterDataManager.Instance.I18N("TERMS_TITLE"), "Items/SettingItems/TermsItem", () => { Application.OpenURL("https://www.studio.example/ja/terms"); });
            AddLine();
            AddSettingItem(MasterDataManager.Instance.I18N("PRIVACY_POLICY_TITLE"), "Items/SettingItems/PrivacyPolicyItem", () => { Application.OpenURL("https://www.studio.example/en/privacy-poilicy"); });
            AddLine();
            // The user's identifier is added as a query parameter. Because it sits inside the
            // lambda, it is read when the row is clicked, not when the row is built.
            AddSettingItem(MasterDataManager.Instance.I18N("CONTACT_TITLE"), "Items/SettingItems/ContactItem", () => { Application.OpenURL("https://support.studio.example/?user_id=" + UserDataManager.Instance.UserStatus.identifier); });
            AddLine();


            // Debug options are appended last, and only when DebugManager reports a debug build.
            if (DebugManager.Instance.IsDebugBuild)
            {
                AddSettingItem("Debug Options", "Items/SettingItem", () =>
                {
                    UIManager.ShowModal(ModalName.MODAL_DEBUG);
                });
                AddLine();
            }
        }
        private void AddLine()
        {
            GameObject line = PrefabManager.LoadPrefab("Items/LineItem", this.m_Content);
            m_SettingObjList.Add(line);
        }
        /// <summary>
        /// Hands the title and callback to the loaded item through a dictionary with the keys
        /// "title" and "OnClick". The item argument picks the prefab path, so each row can use its
        /// own layout.
        /// </summary>
        private void AddSettingItem(string title, string item = "Items/SettingItem", System.Action cb = null)
        {
            Dictionary<string, object> passInDict = new Dictionary<string, object> { { "title", title }, { "OnClick", cb } };
            GNUIBase gnPanel = GNUIManager.LoadUIBase(item, this.m_Content, passInDict);
            m_SettingObjList.Add(gnPanel.gameObject);
        }

        /// <summary>
        /// Loads the toggle row prefab with the same "title" and "OnClick" keys and records it so
        /// ClearObjects can remove it.
        /// </summary>
        private void AddSettingItemToggle(string title, ref bool toggleVar, System.Action cb = null)
        {
            Dictionary<string, object> passInDict = new Dictionary<string, object> { { "title", title }, { "OnClick", cb } };
            GNUIBase gnPanel = GNUIManager.LoadUIBase("Items/SettingItemToggle", this.m_Content, passInDict);
            m_SettingObjList.Add(gnPanel.gameObject);
        }
    }
}
