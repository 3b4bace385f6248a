/*
 * Builds the episode settings modal's list of actions from the drama and episode master data
 * passed in Data. After the first frame, and again on every Resume, LoadItems adds a reset row
 * when save data exists for the episode and a delete row when the drama's assets exist, each
 * followed by a separator line. Every created object is tracked in m_SettingObjList so that
 * ClearObjects can destroy it before the list is rebuilt. Both actions first ask for confirmation
 * through a message modal. Reset sends the saved data to the server, while delete removes the
 * package's assets and then rebuilds the list through Resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

namespace QuavoTo
{
    /// <summary>
    /// エピソード設定モーダル
    /// </summary>
    public class ModalEpisodeSetting : GNUIModal
    {
        /// <summary>
        /// コンテンツ
        /// </summary>
        [SerializeField] Transform m_Content;

        /// <summary>
        /// 設置したオブジェクトを格納するリスト
        /// </summary>
        List<GameObject> m_SettingObjList = new List<GameObject>();

        bool downloadAssetFirstFlg = false;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Destroys rows left from any earlier display; the list itself is only built later, in
            // ExecuteAfterOneFrame.
            ClearObjects();

            var dmd = (DramaMasterData)Data["DramaMasterData"];
        }

        /// <summary>
        /// 最初のフレーム描画後の一度だけ実行されるメソッド
        /// </summary>
        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();

            // Rows are created here rather than in Init, once the first frame has been drawn.
            LoadItems();
        }

        /// <summary>
        /// アイテムをクリアする
        /// </summary>
        void ClearObjects()
        {
            foreach (var obj in m_SettingObjList)
            {
                Destroy(obj);
            }
            // Emptying the list after the objects are destroyed keeps a later ClearObjects from
            // touching destroyed objects.
            m_SettingObjList.Clear();
        }

        /// <summary>
        /// モーダルを復帰した時にコールすべきメソッド
        /// </summary>
        public override void Resume()
        {
            //ItemList再生成
            ClearObjects();
            // The rows depend on what exists at call time, so rebuilding picks up changes such as
            // deleted assets.
            LoadItems();
        }

        /// <summary>
        /// エピソードの進捗リセット
        /// </summary>
        void ResetPrologueProgress()
        {
            // The reset runs only from the confirm callback; the cancel callback does nothing.
            UIManager.Instance.ShowMessageModal(MasterDataManager.Instance.I18N("EPISODE_DATA_RESET"), "", delegate () {
                var dramaData = (DramaMasterData)Data["DramaMasterData"];
                var episodeData = (EpisodeMasterData)Data["EpisodeMasterData"];
                // The save data check is repeated when the user confirms; if no save data exists
                // or none loads, confirming does nothing.
                if (GameManager.Instance.ExistsSaveData(dramaData.DramaId, episodeData.EpisodeId))
                {
                    var userSaveData = GameManager.Instance.LoadSaveData(dramaData.DramaId, episodeData.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                    if (userSaveData != null)
                    {
                        // The loading overlay is hidden in both the success callback and the
                        // failure callback, and each checks for null first.
                        var loading = GlobalSceneManager.ShowLoading();
                        ApiManager.Instance.RequestUserStoryReset(userSaveData,
                        delegate ()
                        {
                            if (loading != null)
                                loading.Hide();
                        },
                            delegate ()
                            {
                                if (loading != null)
                                    loading.Hide();
                            }
                        );  
                    }
                }
            }, delegate () {
            });
        }
        /// <summary>
        /// ドラマデータ削除
        /// </summary>
        void DeleteDramaFile()
        {
            // Deletion runs as a coroutine started on UIManager rather than on this modal.
            UIManager.Instance.ShowMessageModal(MasterDataManager.Instance.I18N("DRAMA_DATA_DELETE"), "", delegate () {
                UIManager.Instance.StartCoroutine(DeleteAssets());
            }, delegate () {
            });
        }

        /// <summary>
        /// ドラマデータ削除コルーチン
        /// </summary>
        /// <returns></returns>
        IEnumerator DeleteAssets()
        {
            var loading = GlobalSceneManager.ShowLoading();
            GameManager.DeleteAssets(((DramaMasterData)Data["DramaMasterData"]).PackageName);
            // Waits half a second after deleting before the loading overlay is hidden.
            yield return new WaitForSeconds(0.5f);
            if (loading != null) loading.Hide();
            // Resume rebuilds the rows, so the delete row is left out once ExistAssets no longer
            // finds the package.
            Resume();
        }

        /// <summary>
        /// ダウンロードしていないアセットを全てダウンロードするメソッド
        /// </summary>
        void DownloadAllAssets()
        {
            UIManager.Instance.ShowMessageModal(MasterDataManager.Instance.I18N("DOWNLOAD_ALL_ASSET"), "", delegate () {
            }, delegate () {
            });
        }

        /// <summary>
        /// アイテムの作成
        /// </summary>
        void LoadItems()
        {
            var dramaData = (DramaMasterData)Data["DramaMasterData"];
            var episodeData = (EpisodeMasterData)Data["EpisodeMasterData"];
            // Example: with save data but no downloaded assets, only the reset row and one
            // separator line are added.
            if (GameManager.Instance.ExistsSaveData(dramaData.DramaId, episodeData.EpisodeId))
            {
                AddSettingItem(MasterDataManager.Instance.I18N("EPISODE_RESET"), "Items/SettingItems/ResetItem", delegate
                {
                    ResetPrologueProgress();
                });
                AddLine();
            }

            if (GameManager.ExistAssets(dramaData.PackageName))
            {
                AddSettingItem(MasterDataManager.Instance.I18N("DATA_DELETE"), "Items/SettingItems/DeleteItem", delegate
                {
                    DeleteDramaFile();
                });
                AddLine();
            }
        }

        /// <summary>
        /// 区切り線を追加
        /// </summary>
        void AddLine()
        {
            // Separator lines go into the same tracking list, so ClearObjects removes them
            // together with the items.
            GameObject line = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
            m_SettingObjList.Add(line);
        }

        /// <summary>
        /// 設定項目を追加
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="item">アイテム</param>
        /// <param name="cb">コールバック</param>
        void AddSettingItem(string title, string item = "Items/SettingItem", Action cb = null)
        {
            // The title and the click action are handed to the loaded UI object through this
            // dictionary, under the keys "title" and "OnClick".
            Dictionary<string, object> paramList = new Dictionary<string, object>();
            paramList["title"] = title;
            paramList["OnClick"] = cb;
            GNUIBase uiObj = GNUIManager.LoadUIBase(item, m_Content, paramList);
            m_SettingObjList.Add(uiObj.gameObject);
        }

        /// <summary>
        /// トグル付きの設定項目を追加
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="item">アイテム</param>
        /// <param name="toggleVar">トグルの初期値</param>
        /// <param name="cb">コールバック</param>
        void AddSettingItemToggle(string title, string item, bool toggleVar, Action<bool> cb = null)
        {
            Dictionary<string, object> paramList = new Dictionary<string, object>();
            GNUIBase uiObj = GNUIManager.LoadUIBase(item, m_Content, paramList);
            // Expects the loaded item to contain a Toggle. Its initial state is set before any
            // listener is attached, so setting it here does not call cb.
            var tgl = uiObj.GetComponentInChildren<Toggle>();
            tgl.isOn = toggleVar;
            paramList["title"] = title;
            // OnClick reports the toggle's current state, while the value-changed listener reports
            // the new value. Both forward to cb only when it is not null.
            paramList["OnClick"] = new Action(() =>
            {
                if (cb != null)
                {
                    cb(tgl.isOn);
                }
            });
            tgl.onValueChanged.AddListener(delegate (bool newVal)
            {
                if (cb != null)
                {
                    cb(newVal);
                }
            });
            m_SettingObjList.Add(uiObj.gameObject);
        }
    }
}
