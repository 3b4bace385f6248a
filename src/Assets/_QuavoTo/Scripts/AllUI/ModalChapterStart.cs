/*
 * Shows a chapter-start dialog for one drama episode. It reads the save in the default slot to
 * find the current chapter, labels its buttons with the next and current chapter numbers, and lets
 * the player either open the next chapter or restart the current one. Init must run first: it
 * remaps the buttons, wires their clicks and then calls Load, which fills dmd and emd, and both
 * action handlers depend on those fields. Each action sends a server request behind a loading
 * overlay. On success it closes the dialog, reloads the save and starts the game from it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalChapterStart : GNUIModal
    {
        /// <summary>
        /// Child object names that Remap searches for under this transform; they must match the
        /// object names in the prefab.
        /// </summary>
        const string BTN_RESTART_CHP = "BtnRestartChapter";
        const string BTN_RESTART_CHP_T = "BtnRestartWithTicket";
        const string BTN_CONTINUE = "BtnContinue";
        const string BTN_BLOCK = "block";

        /// <summary>
        /// Drama and episode the dialog acts on, taken from Data in Load; both action handlers only
        /// send a request when both are non-null.
        /// </summary>
        private DramaMasterData dmd;
        private EpisodeMasterData emd;

        [SerializeField]
        Button BtnRestartChapter;
        [SerializeField]
        Button BtnRestartWithTicket;
        [SerializeField]
        Button BtnContinue;
        /// <summary>
        /// Not serialized: it is only found by name in Remap, and clicking it hides the dialog.
        /// </summary>
        Button BtnBlock;


        [SerializeField]
        Text m_title;
        [SerializeField]
        Text m_start_next_chapter;
        [SerializeField]
        Text m_restart_chapter;

        /// <summary>
        /// Order matters: Remap runs before the listeners are added so they attach to the buttons
        /// found by name, and Load runs last because it toggles those same buttons.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Open();
            Remap();
            if (BtnContinue)
            {
                BtnContinue.onClick.AddListener(OnStartEpisode);
            }
            if (BtnRestartChapter)
            {
                BtnRestartChapter.onClick.AddListener(OnRestartEpisode);
            }
            if (BtnRestartWithTicket)
            {
                // Both restart buttons share one handler; Load decides which one is visible, and
                // OnRestartEpisode itself decides whether a ticket is needed.
                BtnRestartWithTicket.onClick.AddListener(OnRestartEpisode);
            }
            if (BtnBlock)
            {
                BtnBlock.onClick.AddListener(Hide);
            }
            Load();
        }


        public override void Remap()
        {
            // Replaces the inspector-assigned references with the children found by name.
            BtnRestartChapter = transform.Child<Button>(BTN_RESTART_CHP, true);
            BtnRestartWithTicket = transform.Child<Button>(BTN_RESTART_CHP_T, true);
            BtnContinue = transform.Child<Button>(BTN_CONTINUE, true);
            BtnBlock = transform.Child<Button>(BTN_BLOCK, true);
        }

        public void Load()
        {
            if (Data != null)
            {
                // Both keys must be present; otherwise the dialog keeps its prefab texts and dmd
                // and emd stay unset.
                if (Data.ContainsKey("DramaMasterData") && Data.ContainsKey("EpisodeMasterData"))
                {
                    dmd = (DramaMasterData)Data["DramaMasterData"];
                    emd = (EpisodeMasterData)Data["EpisodeMasterData"];

                    if (emd != null)
                    {
                        // With no save in the default slot the player is treated as being at
                        // chapter 1.
                        var chapter = 1;

                        var us = GameManager.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                        if (us != null)
                        {
                            chapter = us.ChapterId;
                        }

                        // Chapter 1 shows the plain restart button and any later chapter shows the
                        // ticket restart button; for a save at chapter 3 the ticket button shows,
                        // the next-chapter text gets 4 and the restart text gets 3.
                        BtnRestartChapter.gameObject.SetActive(chapter==1);
                        BtnRestartWithTicket.gameObject.SetActive(chapter>1);

                        var nChapter = chapter + 1;
                        if (m_start_next_chapter != null)
                        {
                            // The localized strings are format patterns, and the chapter number is
                            // passed as the single format argument.
                            m_start_next_chapter.SetText(string.Format(MasterDataManager.Instance.I18N("START_NEXT_CHAPTER"), nChapter.ToString()));
                        }
                        if (m_restart_chapter != null)
                        {
                            m_restart_chapter.SetText(string.Format(MasterDataManager.Instance.I18N("RESTART_CURRENT_CHAPTER"), chapter.ToString()));
                        }

                        // ドラマのタイトルの時は上書きする
                        if (dmd.PrologueEpisodeId == emd.EpisodeId)
                        {
                            if (m_title)
                            {
                                m_title.SetText(dmd.title);
                            }
                        }
                        else
                        {
                            if (m_title)
                            {
                                m_title.SetText(emd.title);
                            }
                        }
                    }
                }
            }
        }



        // 次のチャプター開始
        public void OnStartEpisode()
        {
            // Opening the next chapter is checked against the locally held ticket count; with zero
            // tickets the not-enough-ticket modal opens instead and no request is sent.
            if (UserDataManager.Instance.UserStatus.TicketNum > 0)
            {
                if (dmd != null && emd != null)
                {
                    // The chapter is read from the save again rather than reused from Load, so the
                    // request uses the save's value at click time; a save at chapter 2 requests
                    // chapter 3.
                    var chapter = 1;

                    var us = GameManager.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                    if (us != null)
                    {
                        chapter = us.ChapterId;
                    }
                    chapter++;

                    var loading = GlobalSceneManager.ShowLoading(true);

                    // Uses the slot from the save if one exists, otherwise the default slot, and
                    // the success callback reloads from that same slot so StartGame receives the
                    // save as read after the request succeeds.
                    ApiManager.Instance.RequestUserStoryOpen(emd.DramaId, emd.EpisodeId, chapter, us?.SaveSlot ?? GameManager.DEFAULT_SAVE_SLOT,
                        ()=>
                        {
                            if (loading != null) loading.Hide();
                            Hide();

                            us = GameManager.Instance.LoadSaveData(emd.DramaId, emd.EpisodeId, us?.SaveSlot ?? GameManager.DEFAULT_SAVE_SLOT);
                            if (us != null)
                            {
                                GameManager.Instance.StartGame(dmd, us);
                            }
                        },
                        () =>
                        {
                            // On failure only the overlay is removed; the dialog stays open so the
                            // player can try again.
                            if (loading != null) loading.Hide();
                        });
                }
            }
            else
            {
                GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
            }
        }

        // 現在のチャプターを再スタート
        public void OnRestartEpisode()
        {
            if (dmd != null && emd != null)
            {
                var chapter = 1;

                var us = GameManager.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                if (us != null)
                {
                    chapter = us.ChapterId;
                }
                // Restarting chapter 1 is allowed with no tickets; any later chapter needs at
                // least one ticket in the held count, otherwise execution falls through to the
                // not-enough-ticket modal.
                if (UserDataManager.Instance.UserStatus.TicketNum > 0 || chapter == 1)
                {
                    var message = MasterDataManager.Instance.I18N("RESTART_CONFIRM_MESSAGE");
                    // The request is deferred until the player confirms; it captures chapter and
                    // us, and the success callback replaces us with the reloaded save.
                    System.Action onOk = () =>
                    {
                        var loading = GlobalSceneManager.ShowLoading(true);

                        ApiManager.Instance.RequestUserStoryRestart(dmd.DramaId, emd.EpisodeId, chapter, us?.SaveSlot ?? GameManager.DEFAULT_SAVE_SLOT,
                        () =>
                        {
                            if (loading != null) loading.Hide();
                            Hide();

                            us = GameManager.Instance.LoadSaveData(emd.DramaId, emd.EpisodeId, us?.SaveSlot ?? GameManager.DEFAULT_SAVE_SLOT);
                            if (us != null)
                            {
                                GameManager.Instance.StartGame(dmd, us);
                            }
                        },
                        () =>
                        {
                            if (loading != null) loading.Hide();
                        });

                    };

                    // The confirmation goes through the in-game UI manager during play and through
                    // the regular UI manager otherwise.
                    if (GameManager.Instance.IsInGame)
                    {
                        GameUIManager.Instance.ShowMessageModal(message, "", onOk, null);
                    }
                    else
                    {
                        UIManager.Instance.ShowMessageModal(message, "", onOk, null);
                    }
                    // Returning here keeps the not-enough-ticket modal from opening after a
                    // confirmation has been shown.
                    return;
                }
            }

            GlobalSceneManager.ShowModal<ModalNotEnoughTicket>(ModalName.MODAL_NOT_ENOUGH_TICKET);
        }



        public void OnBackToHome()
        {
            GameManager.Instance.BackToHome();
        }

        /// <summary>
        /// Unity calls this when the dialog's GameObject is destroyed, so the shop header is closed
        /// along with it.
        /// </summary>
        private void OnDestroy()
        {
            ShopHeader.Close();
        }
    }
}
