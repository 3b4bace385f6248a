/*
 * Drives the end-of-game modal, whose three buttons are wired in Init. Restarting the chapter is
 * enabled only when backup data exists for the loaded save's drama, episode, chapter and slot. It
 * also needs a ticket unless this is chapter 1, and on server success the save is reloaded and the
 * game started again. Restarting from the start resets the first episode of the drama that matches
 * the device package name, then requests a new game in the default slot. The drama link opens the
 * recommend URL and pushes at most one analytics event per modal instance.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// ゲーム終了時のモーダル
    /// </summary>
    public class ModalGameEnd : GNUIModal
    {
        /// <summary>
        /// Child object names used to look up the buttons by name.
        /// </summary>
        private const string BTN_RESTART_ALL = "BtnRestartAll";
        private const string BTN_RESTART_CHP = "BtnRestartChapter";
        private const string BTN_DRAMA_LINK = "BtnDramaLink";

        /// <summary>
        /// 最初から始めるボタン
        /// </summary>
        [SerializeField] Button BtnRestartAll;

        /// <summary>
        /// 章をやり直すボタン
        /// </summary>
        [SerializeField] Button BtnRestartChapter;

        /// <summary>
        /// ドラマへのリンク
        /// </summary>
        [SerializeField] Button BtnDramaLink;

        /// <summary>
        /// Set after the first link click so that the click metric is sent only once per instance.
        /// </summary>
        bool isPushed = false;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Init()
        {
            base.Init();

            //ボタンをマッピング
            BtnRestartAll = BtnRestartAll ?? transform.Child<Button>(BTN_RESTART_ALL);
            // The ?? operator keeps a serialized reference and searches by name only when none is
            // set.
            BtnRestartChapter = BtnRestartChapter ?? transform.Child<Button>(BTN_RESTART_CHP);
            // The drama link is always looked up by name, which replaces any serialized reference.
            BtnDramaLink = transform.Child<Button>(BTN_DRAMA_LINK);

            //逆戻りデータの存在を確認
            var dramaId = GameManager.Instance.LoadedSaveData.DramaId;
            var episodeId = GameManager.Instance.LoadedSaveData.EpisodeId;
            var chapterId = GameManager.Instance.LoadedSaveData.ChapterId;
            var saveSlot = GameManager.Instance.LoadedSaveData.SaveSlot;
            // Both the chapter restart button and the drama link are enabled only when this backup
            // exists; restarting from the beginning does not depend on it.
            var backupSaveDataExist = GameManager.Instance.ExistsBackupData(dramaId, episodeId, chapterId, saveSlot);

            //ボタンのイベントリスナー設定
            if (BtnRestartChapter)
            {
                BtnRestartChapter.interactable = backupSaveDataExist;
                BtnRestartChapter.onClick.AddListener(RestartChapter);
            }
            if (BtnDramaLink)
            {
                BtnDramaLink.interactable = backupSaveDataExist;
                BtnDramaLink.onClick.AddListener(JumpDramaLink);
            }
            if (BtnRestartAll)
            {
                BtnRestartAll.onClick.AddListener(RestartEpisode);
            }
        }

        /// <summary>
        /// Reads the save identifiers again when clicked, from whatever save data is loaded at that
        /// moment.
        /// </summary>
        public void RestartChapter()
        {
            var dramaId = GameManager.Instance.LoadedSaveData.DramaId;
            var episodeId = GameManager.Instance.LoadedSaveData.EpisodeId;
            var saveSlot = GameManager.Instance.LoadedSaveData.SaveSlot;
            var chapterId = GameManager.Instance.LoadedSaveData.ChapterId;

            // Example: with zero tickets, chapter 1 still shows the confirmation, while chapter 2
            // opens the not-enough-ticket modal instead.
            if (UserDataManager.Instance.UserStatus.TicketNum > 0 || chapterId == 1)
            {
                GameUIManager.Instance.ShowMessageModal(MasterDataManager.Instance.I18N("RESTART_CONFIRM_MESSAGE"), "", delegate ()
                {
                    var loading = GlobalSceneManager.ShowLoading();
                    // The server request runs only after confirmation. On success the modal hides
                    // itself, reloads the save for the same slot and starts the game with the
                    // loaded drama data.
                    ApiManager.Instance.RequestUserStoryRestart(dramaId, episodeId, chapterId, saveSlot, delegate () {
                        if (loading != null)
                            loading.Hide();
                        Hide();
                        UserSaveData userSaveData = GameManager.Instance.LoadSaveData(dramaId, episodeId, saveSlot);
                        if(userSaveData != null)
                        {
                            GameManager.Instance.StartGame(GameManager.Instance.LoadedDramaData,userSaveData);
                        }
                    }, delegate () {
                        if (loading != null)
                            loading.Hide();
                    });
                }, delegate () {

                });
            }
            else
            {

                GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
            }
        }

        /// <summary>
        /// エピソードをやり直す
        /// </summary>
        void RestartEpisode()
        {
            GlobalSceneManager.ShowMessageModal(MasterDataManager.Instance.I18N("EPISODE_DATA_RESET"), "", delegate () {
                // The drama is looked up by the device package name rather than taken from the
                // loaded save, and its first listed episode is the one that is reset.
                DramaMasterData dmd = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPackageName());
                int episodeId = dmd.EpisodeList.First().EpisodeId;
                EpisodeMasterData emd = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);
                Debug.LogFormat("emd.EpisodeId:{0}", emd);

                // If that episode has no save in the default slot, nothing happens after
                // confirmation.
                if (GameManager.Instance.ExistsSaveData(dmd.DramaId, emd.EpisodeId))
                {
                    var userSaveData = GameManager.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                    if (userSaveData != null)
                    {
                        var loading = GlobalSceneManager.ShowLoading();
                        ApiManager.Instance.RequestUserStoryReset(userSaveData,
                        delegate ()
                        {
                            if (loading != null)
                            {
                                loading.Hide();
                            }
                            // Drama data is fetched again before the game is started at the
                            // drama's first episode in the default slot.
                            dmd = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPackageName());
                            GameManager.Instance.RequestGameStart(dmd.DramaId, dmd.EpisodeList.First().EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                        },
                            delegate ()
                            {
                                if (loading != null)
                                    loading.Hide();
                            }
                        );
                    }
                }
            }, delegate ()
            {
            });
        }

        /// <summary>
        /// ドラマへのリンクを開く
        /// </summary>
        void JumpDramaLink()
        {
            // The URL opens on every click; only the metric is limited to one push.
            DeviceUtil.OpenRecommendUrl();
            if (!isPushed)
            {
                MetricsAnalyticsData.PushData("click", "dr_end_url");
                isPushed = true;
            }
        }

        /// <summary>
        /// モーダル表示
        /// </summary>
        public static ModalGameEnd Show()
        {
            // Uses the in-game UI manager while a game is running and the regular UI manager
            // otherwise, both with the same modal name.
            return (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)? GameUIManager.ShowModal<ModalGameEnd>(ModalName.MODAL_GAME_END).GetComponent<ModalGameEnd>(): UIManager.ShowModal<ModalGameEnd>(ModalName.MODAL_GAME_END).GetComponent<ModalGameEnd>();
        }
    }
}
