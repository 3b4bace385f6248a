/*
 * Drives the end-of-chapter modal, which offers restarting the current chapter, continuing to the
 * next one, or opening a drama link. Init reads the loaded save's drama, episode, chapter and
 * slot. It shows the free restart button on chapter 1 and the ticket restart button on later
 * chapters, and enables both only when a backup of the save exists. Restart and continue each ask
 * ApiManager to reset or open a chapter and, on success, reload the save data and start the game
 * again through GameManager. A shop header is shown one frame after setup and closed when the
 * object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalChapterEnd : GNUIModal
    {
        const string BTN_END_GAME = "BtnEndGame";
        const string BTN_RESTART_CHP = "BtnRestartChapter";
        const string BTN_RESTART_CHP_T = "BtnRestartWithTicket";
        const string BTN_CONTINUE_ON = "BtnContinue";
        const string BTN_DRAMA_LINK = "BtnDramaLink";

        /// <summary>
        /// Serialized references from the prefab take priority, and Remap fills only the ones left
        /// empty. The exceptions are the ticket restart and drama link buttons, which Remap always
        /// looks up by name.
        /// </summary>
        [SerializeField]
        Button BtnEndGame;
        [SerializeField]
        Button BtnRestartChapter;
        [SerializeField]
        Button BtnRestartWithTicket;
        [SerializeField]
        Button BtnContinueOn;
        [SerializeField]
        Button BtnDramaLink;

        /// <summary>
        /// Set once the drama link click is logged, so the metric is sent at most once per modal
        /// instance.
        /// </summary>
        bool isPushed;

        public override void Init()
        {
            base.Init();
            Remap();

            int dramaId = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.DramaId;
            int episodeId = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.EpisodeId;
            int chapterId = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.ChapterId;
            int saveSlot = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.SaveSlot;
            // Restart needs a backup of this save, so without one both restart buttons can be
            // visible but cannot be pressed.
            bool hasbk = SingletonMonoBehaviour<GameManager>.Instance.ExistsBackupData(dramaId, episodeId, chapterId, saveSlot);

            BtnEndGame?.gameObject.SetActive(false);

            if (BtnRestartChapter)
            {
                BtnRestartChapter.interactable = hasbk;
                BtnRestartChapter.onClick.AddListener(RestartChapter);
                // Chapter 1 uses the free restart button and every later chapter uses the ticket
                // one. For a chapter id below 1, neither is shown. Both buttons run
                // RestartChapter, which checks tickets itself.
                BtnRestartChapter.gameObject.SetActive(chapterId == 1);
            }

            if (BtnRestartWithTicket)
            {
                BtnRestartWithTicket.interactable = hasbk;
                BtnRestartWithTicket.onClick.AddListener(RestartChapter);
                BtnRestartWithTicket.gameObject.SetActive(chapterId > 1);
            }

            if (BtnDramaLink)
                BtnDramaLink.onClick.AddListener(JumpDramaLink);

            if (BtnContinueOn)
                BtnContinueOn.onClick.AddListener(OnContinue);
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            // The shop header is shown one frame after setup rather than in Init; OnDestroy closes
            // it again.
            ShopHeader.Show(this.transform);
        }
        public override void Remap()
        {
            BtnEndGame = BtnEndGame ?? this.transform.Child<Button>(BTN_END_GAME);
            BtnRestartChapter = BtnRestartChapter ?? this.transform.Child<Button>(BTN_RESTART_CHP);
            BtnRestartWithTicket = this.transform.Child<Button>(BTN_RESTART_CHP_T);
            BtnContinueOn = BtnContinueOn ?? this.transform.Child<Button>(BTN_CONTINUE_ON);
            BtnDramaLink = this.transform.Child<Button>(BTN_DRAMA_LINK);
        }

        public void RestartChapter()
        {
            int dramaId = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.DramaId;
            int episodeId = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.EpisodeId;
            int slot = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.SaveSlot;
            int chapterId = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.ChapterId;
            // Chapter 1 can be restarted without tickets, but any later chapter needs at least one
            // ticket. Otherwise the not-enough-ticket modal opens instead of the confirmation.
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum > 0 || chapterId == 1)
            {
                // The restart request is sent only after the player confirms. The cancel action
                // does nothing and leaves this modal open.
                SingletonMonoBehaviour<GameUIManager>.Instance.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("RESTART_CONFIRM_MESSAGE"), "", () =>
                {
                    var loading = GlobalSceneManager.ShowLoading(true);
                    SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStoryRestart(dramaId, episodeId, chapterId, slot,
                    () =>
                    {
                        if (loading != null)
                            loading.Hide();

                        // Hides this modal first, then restarts the game only if save data for the
                        // same drama, episode and slot loads.
                        Hide();
                        var data = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dramaId, episodeId, slot);
                        if (data != null)
                        {
                            SingletonMonoBehaviour<GameManager>.Instance.StartGame(SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData, data, null, null);
                        }
                    }, () =>
                    {
                        // A failed request only hides the loading indicator and leaves this modal
                        // open.
                        if (loading != null)
                            loading.Hide();
                    });
                }, () => { });
            }
            else
            {
                GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
            }
        }

        public void OnContinue()
        {
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum > 0)
            {
                // Needs both master data entries in the modal's Data. Without them, or if either
                // is null, the click does nothing even when tickets are available.
                if (Data != null && Data.ContainsKey("DramaMasterData") && Data.ContainsKey("EpisodeMasterData"))
                {
                    var dmd = (DramaMasterData)Data["DramaMasterData"];
                    var emd = (EpisodeMasterData)Data["EpisodeMasterData"];
                    if (dmd != null && emd != null)
                    {

                        // The next chapter is the saved chapter plus one; for example, a save at
                        // chapter 3 opens chapter 4. With no save in the default slot, chapter 1
                        // is assumed, so chapter 2 is opened.
                        int chapterId = 1;
                        var sd = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                        if (sd != null)
                        {
                            chapterId = sd.ChapterId;
                        }
                        chapterId++;

                        var loading = GlobalSceneManager.ShowLoading(true);
                        // Uses the save's own slot when one was found and otherwise the default
                        // slot; the same rule is applied again when reloading.
                        SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStoryOpen(emd.DramaId, emd.EpisodeId, chapterId, sd?.SaveSlot ?? GameManager.DEFAULT_SAVE_SLOT,
                        () =>
                        {
                            if (loading != null)
                                loading.Hide();
                            sd = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(emd.DramaId, emd.EpisodeId, sd?.SaveSlot ?? GameManager.DEFAULT_SAVE_SLOT);
                            if (sd != null)
                            {
                                SingletonMonoBehaviour<GameManager>.Instance.StartGame(dmd, sd, null, null);
                            }

                            // The modal is hidden after a successful request even if the reloaded
                            // save is null and no game starts.
                            Hide();
                        }, () =>
                        {
                            if (loading != null)
                                loading.Hide();
                        });
                    }
                }
            }
            else
            {
                GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
            }
        }

        void JumpDramaLink ()
        {
            DeviceUtil.OpenRecommendUrl();
            // The recommend URL opens on every click, but the metric is pushed only the first
            // time.
            if (!isPushed)
            {
                MetricsAnalyticsData.PushData("click", "ch_end_url");
                isPushed = true;
            }
        }

        /// <summary>
        /// チャプター終了モーダル表示
        /// </summary>
        public static void Show()
        {
            GlobalSceneManager.ShowModal<ModalChapterEnd>(ModalName.MODAL_CHAPTER_END);
        }

        void OnDestroy()
        {
            ShopHeader.Close();
        }
    }
}
