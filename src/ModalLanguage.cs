/*
 * Lists every language from the master data as a clickable row, with a separator line between
 * rows, built after the first frame and rebuilt on Resume. Picking a row sends the language choice
 * to the server and reloads the login scene on success. The loading overlay is hidden whether the
 * request succeeds or fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// 言語選択モーダル
    /// </summary>
    public class ModalLanguage : GNUIModal
    {
        [SerializeField] Transform m_Content;

        /// <summary>
        /// Tracks both rows and separator lines so that ClearObjects can destroy them.
        /// </summary>
        List<GameObject> m_loadObjList = new List<GameObject>();

        public override void Resume()
        {
            base.Resume();

            ClearObjects();
            LoadItems();
        }

        public override void Init()
        {
            base.Init();
            ClearObjects();
        }

        /// <summary>
        /// 最初のフレーム描画後の一度だけ実行されるメソッド
        /// </summary>
        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            LoadItems();
        }

        /// <summary>
        /// アイテムをクリアする
        /// </summary>
        void ClearObjects()
        {
            foreach (var obj in m_loadObjList)
            {
                Destroy(obj);
            }
            m_loadObjList.Clear();
        }

        void LoadItems()
        {
            var languageList = MasterDataManager.Instance.LanguageList;
            for (var i = 0; i < languageList.Count; i++)
            {
                // Example: three languages give row, line, row, line, row, which is two lines in
                // all.
                if(i > 0)
                    AddLine();
                // Because this variable is declared inside the loop, each click handler keeps its
                // own language.
                LanguageMasterData lmd = languageList[i];
                AddSettingItem(lmd.Title, delegate
                {
                    RequestLanguageSelect(lmd.LanguageId);
                });
            }
        }

        void RequestLanguageSelect(int languageId)
        {
            var loading = GlobalSceneManager.ShowLoading();
            ApiManager.Instance.RequestLanguageSelect(languageId, delegate () {
                if (loading != null)
                    loading.Hide();
                // The login scene is reloaded only after the server accepts the choice.
                GlobalSceneManager.ReloadLoginScene();
            }, delegate ()
            {
                if (loading != null)
                    loading.Hide();
            });
            
        }

        /// <summary>
        /// 区切り線を追加
        /// </summary>
        void AddLine()
        {
            GameObject line = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
            m_loadObjList.Add(line);
        }

        /// <summary>
        /// 設定項目を追加
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="cb">コールバック</param>
        void AddSettingItem(string title, Action cb = null)
        {
            Dictionary<string, object> paramList = new Dictionary<string, object>();
            paramList["title"] = title;
            paramList["OnClick"] = cb;
            GNUIBase uiObj = GNUIManager.LoadUIBase("Items/SettingItem", m_Content, paramList);
            m_loadObjList.Add(uiObj.gameObject);
        }
    }
}
