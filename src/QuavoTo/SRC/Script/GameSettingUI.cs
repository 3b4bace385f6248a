/*
 * Builds a settings modal as a list of prefab rows under m_Content: a rename row, and in debug
 * builds extra rows for auto play, chapter change, page jump and a debug-info toggle, each
 * followed by a separator line. Every row created is recorded in m_SettingObjList so that
 * ClearObjects can destroy them all before the list is rebuilt. Init clears the rows and stops
 * auto play. The rows are first built one frame later in ExecuteAfterOneFrame, and Resume clears
 * and rebuilds them.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


namespace QuavoTo
{
    public class GameSettingUI : GNUIModal
    {
        [SerializeField]
        private Transform m_Content;

        public override void Init() {
            base.Init();
            // Rows left from an earlier opening are destroyed before LoadItems adds new ones.
            ClearObjects();
            SingletonMonoBehaviour<GameManager>.Instance.AutoStop();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            LoadItems();
        }

        private void ClearObjects() {
            foreach (GameObject obj in m_SettingObjList) {
                UnityEngine.Object.Destroy(obj);
            }

            // Emptied after destroying, so the list holds only rows of the current build.
            m_SettingObjList.Clear();
        }

        private List<GameObject> m_SettingObjList = new List<GameObject>();

        public override void Resume()
        {
            // Rebuilds from scratch so that values such as the debug toggle's state are read
            // again.
            ClearObjects();
            LoadItems();
        }

        public void OpenNameSetting() {
            StartCoroutine(GameUIManager.OpenInputNickName());
        }

        void LoadItems() {
            AddSettingItem(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("SETTING_NAME"), "Items/SettingItems/RenameItem", () => {
                OpenNameSetting();
            });

            AddLine();


            // debug info (DEBUG BUILD ONLY) -----------
            if (SingletonMonoBehaviour<DebugManager>.Instance.IsDebugBuild)
            {
                // add auto mode
                AddSettingItem("AUTO", "Items/SettingItem", () => {
                    SingletonMonoBehaviour<GameManager>.Instance.Auto();
                    // Closes the settings modal after switching on auto play.
                    Hide();
                });

                AddLine();

                // add chapter selection
                AddSettingItem("CHAPTER CHANGE", "Items/SettingItem", () => {
                    GameUIManager.ShowModal(ModalName.MODAL_CHAPTER_LIST, null, null, true);
                });

                AddLine();

                // add jump to page button
                AddSettingItem("JUMP TO", "Items/SettingItem", () => {
                    StartCoroutine(GameUIManager.OpenInputJumpCommand());
                });

                AddLine();
                
                // add debug info toggle
                AddSettingItemToggle("SHOW DEBUG INFO", (SingletonMonoBehaviour<DebugManager>.Instance.ShowDebugInfo), "Items/SettingItemToggle", (bool newVal) => {
                    SingletonMonoBehaviour<DebugManager>.Instance.ShowDebugInfo = newVal;
                    SingletonMonoBehaviour<GameUIManager>.Instance.InGameDebugUI.gameObject.SetActive(newVal);
                });

                AddLine();
            }
        }

        void AddLine() {

            GameObject line = PrefabManager.LoadPrefab("Items/LineItem", m_Content, null);
            m_SettingObjList.Add(line);
        }

        void AddSettingItem(string title, string item = "Items/SettingItem", Action cb = null) {

            // The row gets its label under "title" and its click callback under "OnClick"; cb may
            // be null.
            Dictionary<string, object> data = new Dictionary<string, object> ();
            data["title"] = title;
            data["OnClick"] = cb;
            GNUIBase newItem = GNUIManager.LoadUIBase(item, m_Content, data);
            m_SettingObjList.Add(newItem.gameObject);
        }

        void AddSettingItemToggle(string title, bool toggleVar, string item = "Items/SettingItemToggle", Action<bool> cb = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            // The toggle is looked up inside the loaded row, so its state can only be set after
            // LoadUIBase returns.
            GNUIBase newItem = GNUIManager.LoadUIBase(item, m_Content, data);

            UnityEngine.UI.Toggle tgl = newItem.GetComponentInChildren<UnityEngine.UI.Toggle>();
            // Set before the listener below is added, so this initial value does not call cb.
            tgl.isOn = toggleVar;
            
            data["title"] = title;
            // Built after tgl is known because it reads the toggle's current value; a click passes
            // tgl.isOn to cb.
            data["OnClick"] = (Action)(() => {
                if (cb != null)
                    cb(tgl.isOn);
            });

            // Every change of the toggle, whether by click or by code, passes the new value to cb.
            tgl.onValueChanged.AddListener((bool newVal) =>
            {
                if (cb != null)
                    cb(newVal);
            });

            m_SettingObjList.Add(newItem.gameObject);
        }
    }
}
