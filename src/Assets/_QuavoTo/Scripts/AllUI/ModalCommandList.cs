/*
 * Lists the commands of the game's active thread as tappable rows, highlights the thread's current
 * command, and resumes the game from whichever command the player taps. Rows are built one frame
 * after Init and rebuilt on Resume. Every spawned row is recorded in m_SettingObjList so
 * ClearObjects can destroy it before a rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace QuavoTo
{
    public class ModalCommandList : GNUIModal
    {

        [SerializeField]
        Transform m_Content;

        List<GameObject> m_SettingObjList = new List<GameObject>();


        /// <summary>
        /// With no active thread, or one without commands, an empty list is returned so LoadItems
        /// adds no rows; the current id then falls back to 1.
        /// </summary>
        List<Command> Commands => GameManager.Instance.ActiveThread == null || GameManager.Instance.ActiveThread.Commands == null ? new List<Command>() : GameManager.Instance.ActiveThread.Commands;
        int CurrentCommandId => GameManager.Instance.ActiveThread == null ? 1 : GameManager.Instance.ActiveThread.CommandId;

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

        void ClearObjects()
        {
            foreach (var obj in m_SettingObjList)
            {
                Destroy(obj);
            }
            m_SettingObjList.Clear();

        }


        public override void Resume()
        {
            ClearObjects();
            LoadItems();
        }

        void LoadItems()
        {
            foreach (var cmd in Commands)
            {
                string str = "";
                // The current command's text is wrapped in a rich-text color tag, opened before
                // cmd.ToString() and closed after it.
                if (CurrentCommandId == cmd.Id)
                {
                    str += "<color=#FF1B00>";
                }

                str += cmd.ToString();

                if (CurrentCommandId == cmd.Id)
                {
                    str += "</color>";
                }
                // Each iteration's cmd is captured separately, so every row resumes from its own
                // command id.
                AddSettingItem(str, () =>
                {
                    GameManager.Instance.ResumeGame(cmd.Id);
                });
            }


        }

        void AddLine()
        {
            GameObject lineObj = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
            m_SettingObjList.Add(lineObj);
        }

        /// <summary>
        /// The title and click callback are passed to the loaded SettingItem through the data
        /// dictionary, and the returned object is tracked so the next clear destroys it.
        /// </summary>
        void AddSettingItem(string title, Action cb = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["title"] = title;
            data["OnClick"] = cb;

            var settingObj = GNUIManager.LoadUIBase("Items/SettingItem", m_Content, data);

            m_SettingObjList.Add(settingObj.gameObject);
        }


        /// <summary>
        /// The toggle starts at toggleVar; both a value change and the row's OnClick entry forward
        /// the toggle state to cb, which may be null.
        /// </summary>
        void AddSettingItemToggle(string title, bool toggleVar, Action<bool> cb = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            var settingObj = GNUIManager.LoadUIBase("Items/SettingItemToggle", m_Content, data);
            var tgl = settingObj.GetComponentInChildren<Toggle>();
            tgl.isOn = toggleVar;


            data["title"] = title;
            data["OnClick"] = new Action(() => { cb?.Invoke(tgl.isOn); });

            tgl.onValueChanged.AddListener((bool newVal) =>
            {
                cb?.Invoke(newVal);
            });



            m_SettingObjList.Add(settingObj.gameObject);
        }

    }

}
