/*
 * Shows the user settings list: a row with the user's identifier, followed by a separator.
 * Clicking the row copies the identifier to the clipboard and confirms with a message modal. Rows
 * are built a frame after Init and rebuilt on Resume, and ClearObjects removes the recorded rows
 * first, so returning to the modal does not duplicate them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using QuavoTo;

namespace QuavoTo
{
    public class ModalUserSetting : GNUIModal
    {
        [SerializeField] private Transform m_Content;
        private List<GameObject> m_SettingObjList = new List<GameObject>();

        public override void Init()
        {
            base.Init();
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
        /// <summary>
        /// Rebuilds the list whenever the modal resumes, so the displayed identifier reflects the
        /// current UserStatus.
        /// </summary>
        public override void Resume()
        {
            ClearObjects();
            LoadItems();
        }
        private void LoadItems()
        {
            string userId = "ID : " + UserDataManager.Instance.UserStatus.identifier;

            AddSettingItem(userId, () =>
             {
                 // TextEditor serves as a clipboard helper here. Selecting all its text and
                 // calling Copy puts the raw identifier, without the "ID : " prefix, on the system
                 // clipboard.
                 TextEditor te = new TextEditor { text = UserDataManager.Instance.UserStatus.identifier };
                 te.SelectAll();
                 te.Copy();
                 GlobalSceneManager.ShowMessageModal(
                     MasterDataManager.Instance.I18N("USER_ID_COPY_COMPLETE"),
                     "",null, null, true);
             });
            AddLine();
        }
        private void AddLine()
        {
            GameObject line = PrefabManager.LoadPrefab("Items/LineItem", this.m_Content);
            m_SettingObjList.Add(line);
        }
        private void AddSettingItem(string title, Action cb = null)
        {
            Dictionary<string, object> passInDict = new Dictionary<string, object> { { "title", title }, { "OnClick", cb } };
            GNUIBase gnPanel = GNUIManager.LoadUIBase("Items/SettingItem", this.m_Content, passInDict);
            m_SettingObjList.Add(gnPanel.gameObject);
        }
        /// <summary>
        /// Sets the toggle's initial state from toggleVar. Both row clicks and value changes are
        /// forwarded to cb with the toggle's current state, and a null cb is ignored.
        /// </summary>
        private void AddSettingItemToggle(string title,  bool toggleVar, Action<bool> cb = null)
        {
            Dictionary<string, object> passInDict = new Dictionary<string, object> ();
            GNUIBase gnPanel = GNUIManager.LoadUIBase("Items/SettingItemToggle", this.m_Content, passInDict);
            Toggle tgl = gnPanel.GetComponentInChildren<Toggle>();
            tgl.isOn = toggleVar;
            passInDict["title"] = title;
            passInDict["OnClick"] = new Action(() =>
            {
                if (cb != null) cb(tgl.isOn);
            });
            tgl.onValueChanged.AddListener((newVal) =>
            {
                if (cb != null) cb(newVal);
            });
            m_SettingObjList.Add(gnPanel.gameObject);
        }
    }
}
