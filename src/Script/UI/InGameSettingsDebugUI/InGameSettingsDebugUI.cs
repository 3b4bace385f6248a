/*
 * Builds a debug settings modal whose rows are created at runtime under a content container. Init
 * pauses auto play, resolves the container and close button, and empties the container. The rows
 * are added one frame later by ExecuteAfterOneFrame, and Resume rebuilds them from scratch so a
 * returning modal shows current toggle states. Each row is spawned from a prefab by name, with
 * separator lines between rows.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class InGameSettingsDebugUI : GNUIModal
    {

        /// <summary>
        /// Returns only the direct children of the container, including inactive ones;
        /// GetComponentsInChildren also returns the container itself and every grandchild, and the
        /// parent check drops those.
        /// </summary>
        List<Transform> ItemObjList
        {
            get
            {
                return m_Content.GetComponentsInChildren<Transform>(true).Where(c => c.transform.parent == m_Content).ToList();
            }
        }
        public override void Init()
        {
            base.Init();

            SingletonMonoBehaviour<GameManager>.Instance.AutoStop();


            Remap();
            // Remap must run first, because ClearObjects destroys the children of m_Content, which
            // is only set by Remap.
            ClearObjects();

            m_BtnClose.onClick.AddListener(() =>
            {
                Hide();
            });
        }


        public override void Remap()
        {
            m_Content = transform.Child(CONTENT, true);
            m_BtnClose = transform.Child<Button>(BTN_CLOSE, true);
        }




        [SerializeField] private Transform m_Content;
        private const string CONTENT = "Content";

        [SerializeField] private Button m_BtnClose;
        private const string BTN_CLOSE = "BtnClose";

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            LoadItems();
        }

        private void ClearObjects()
        {
            m_Content.DestroyChildren();
        }

        /// <summary>
        /// Clears before loading; otherwise a second LoadItems call would append a duplicate set of
        /// rows.
        /// </summary>
        public override void Resume()
        {
            ClearObjects();
            LoadItems();
        }

        private void LoadItems()
        {

            AddSettingItem("JUMP TO", () =>
            {
                StartCoroutine(GameUIManager.OpenInputJumpCommand());
            });
            AddLine();


            // The toggle starts from the current ShowDebugInfo value; flipping it writes the flag
            // back and shows or hides the in-game debug overlay to match.
            AddSettingItemToggle("SHOW DEBUG INFO", SingletonMonoBehaviour<DebugManager>.Instance.ShowDebugInfo, (newVal) =>
            {
                SingletonMonoBehaviour<DebugManager>.Instance.ShowDebugInfo = newVal;
                GameUIManager.Instance.InGameDebugUI.gameObject.SetActive(newVal);
            });
            AddLine();

            AddSettingItem("AUTO", () =>
            {
                SingletonMonoBehaviour<GameManager>.Instance.Auto();
                Hide();
            });
            AddLine();

            AddSettingItem("CHAPTER CHANGE", () =>
            {
                GameUIManager.ShowModal(ModalName.MODAL_CHAPTER_LIST, null, null);
            });
            AddLine();

            AddSettingItem("COMMAND LIST", () =>
            {
                GameUIManager.ShowModal(ModalName.MODAL_COMMAND_LIST, null, null);
            });
            AddLine();

            AddSettingItem("MORE OPTIONS", () =>
            {
                GameUIManager.ShowModal<ModalDebug>(ModalName.MODAL_DEBUG, null, null);

            });
        }

        void AddLine()
        {
            PrefabManager.LoadPrefab("Items/LineItem", this.m_Content);
        }

        /// <summary>
        /// Passes the label and click handler to the prefab through a dictionary keyed by "title"
        /// and "OnClick"; a null cb is stored as it is.
        /// </summary>
        void AddSettingItem(string title, Action cb = null)
        {
            var value = new Dictionary<string, object>();
            value["title"] = title;
            value["OnClick"] = cb;

            GNUIManager.LoadUIBase("Items/SettingItem", this.m_Content, value, true);
        }

        void AddSettingItemToggle(string title, bool toggleVar, Action<bool> cb = null)
        {
            var value = new Dictionary<string, object>();
            var settingItem = GNUIManager.LoadUIBase("Items/SettingItemToggle", this.m_Content, value, true);
            var tgl = settingItem.GetComponentInChildren<Toggle>();
            // isOn is set before the listener is attached, so the initial value does not call cb;
            // after that, every change calls cb with the new state.
            tgl.isOn = toggleVar;
            value["title"] = title;
            value["OnClick"] = (Action)(() => { cb?.Invoke(tgl.isOn); });
            tgl.onValueChanged.AddListener((newVal) => { cb?.Invoke(newVal); });

        }



        /// <summary>
        /// Opens through GameUIManager while a game is running and through UIManager otherwise, so
        /// the same modal can be shown from both contexts.
        /// </summary>
        public static void Show()
        {
            if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
                GameUIManager.ShowModal<InGameSettingsDebugUI>(ENGINE_V1_COMPONENT.IN_GAME_SETTINGS_DEBUG_UI, null, null);
            else
                UIManager.ShowModal<InGameSettingsDebugUI>(ENGINE_V1_COMPONENT.IN_GAME_SETTINGS_DEBUG_UI, null, null);

        }
    }
}
