/*
 * Lists the chapters of the loaded save's episode as clickable rows in m_Content, each followed by
 * a separator line. Every spawned object is kept in m_SettingObjList, so Init and Resume can
 * destroy the old rows before the list is rebuilt. Picking a row starts that chapter through the
 * API for a save with a positive drama id, and on the local server otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalChapterList : GNUIModal
    {
        [SerializeField]
        private Transform m_Content = null;

        /// <summary>
        /// Holds every row and line created here; ClearObjects destroys them all and empties the
        /// list.
        /// </summary>
        private List<GameObject> m_SettingObjList = new List<GameObject>();

        public override void Init()
        {
            base.Init();
            ClearObjects();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            // Rows are built one frame after Init, which only cleared the old ones.
            LoadItems();
        }

        private void ClearObjects()
        {
            foreach (var obj in m_SettingObjList)
            {
                Destroy(obj);
            }
            m_SettingObjList.Clear();
        }

        public override void Resume()
        {
            // Clearing first keeps a resumed modal from listing each chapter twice.
            ClearObjects();
            LoadItems();
        }

        private void ChangeChapter(UserSaveData saveData, ChapterManifest chap)
        {
            int dramaId = saveData.DramaId;
            int episodeId = saveData.EpisodeId;
            // A drama id above zero goes through the server. Zero or below starts the chapter on
            // the local server with fixed arguments and the default slot.
            if (dramaId > 0)
            {
                var loading = GlobalSceneManager.ShowLoading(true);
                SingletonMonoBehaviour<ApiManager>.Instance.RequestDummyUserStoryOpen(dramaId, episodeId, chap.ChapterId, saveData.SaveSlot,
                () =>
                {
                    if (loading != null)
                        loading.Hide();

                    // Save data is reloaded after the request succeeds, so StartGame gets fresh
                    // data rather than the copy captured when the row was built.
                    saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dramaId, episodeId, saveData.SaveSlot);
                    SingletonMonoBehaviour<GameManager>.Instance.StartGame(SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData, saveData);
                }, () =>
                {
                    if (loading != null)
                        loading.Hide();
                });
            }
            else
            {
                var dm = SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData;
                SingletonMonoBehaviour<GameManager>.Instance.StartOnLocalServer(dm.title, "en", episodeId, chap.ChapterId, 1, GameManager.DEFAULT_SAVE_SLOT);
            }
        }
        private void LoadItems()
        {
            var saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData;
            if (saveData == null)
                return;

            // Episodes are matched by comparing the save's StoryId with EpisodeId; if no episode
            // matches, the list stays empty.
            var storyData = SingletonMonoBehaviour<GameManager>.Instance.Engine.Manifest.Episodes.Find(e => e.EpisodeId == saveData.StoryId);
            if (storyData != null)
            {
                storyData.Chapters.ForEach(chap =>
                {
                    AddSettingItem(chap.Name, () => { ChangeChapter(saveData, chap); });
                    AddLine();
                });
            }
        }
        private void AddLine()
        {
            var line = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
            m_SettingObjList.Add(line);
        }

        private void AddSettingItem(string title, Action cb = null)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["title"] = title;
            param["OnClick"] = cb;

            var ui = GNUIManager.LoadUIBase("Items/SettingItem", m_Content, param);
            m_SettingObjList.Add(ui.gameObject);
        }
        private void AddSettingItemToggle(string title, bool toggleVar, Action<bool> cb = null)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            var ui = GNUIManager.LoadUIBase("Items/SettingItemToggle", m_Content, param);
            Toggle tgl = ui.GetComponentInChildren<Toggle>();
            // isOn is set before the listener is added, so the initial value does not fire cb.
            tgl.isOn = toggleVar;

            param["title"] = title;
            param["OnClick"] = new Action(() =>
            {
                if (cb != null)
                    cb(tgl.isOn);
            });
            // cb receives the new state on every change of the toggle.
            tgl.onValueChanged.AddListener((bool newVal) =>
            {
                if (cb != null)
                    cb(newVal);
            });

            m_SettingObjList.Add(ui.gameObject);
        }
    }
}
