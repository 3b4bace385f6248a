/*
 * Shows one item of the drama and episode pages: an episode's title followed by the chapter of its
 * default-slot save, or "New" when it has no save, and otherwise the drama's title. OnPlay starts
 * the episode from that same slot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// A drama or an episode on the drama and episode pages (Items/ProductDetailItem, EpisodeItem, EpisodeDetailItem)
    /// </summary>
    public class DramaItem : GNUIComponent
    {
        [SerializeField]
        private Text m_Title;

        public override void Init()
        {
            base.Init();

            // The episode key wins when both keys are present, so an item carries either an
            // episode or a drama.
            if (Data.ContainsKey("EpisodeMasterData"))
            {
                var episode = (EpisodeMasterData)Data["EpisodeMasterData"];
                var save = GameManager.Instance.LoadSaveData(episode.DramaId, episode.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                // For example, an episode titled "Ep1" whose save stopped at chapter 3 reads "Ep1
                // : Chapter 3".
                m_Title.text = episode.title + " : " + (save != null ? "Chapter " + save.ChapterId : "New");
            }
            else
            {
                m_Title.text = ((DramaMasterData)Data["DramaMasterData"]).title;
            }
        }

        public void OnPlay()
        {
            // OnPlay reads the episode key, so it only works on an episode item.
            var episode = (EpisodeMasterData)Data["EpisodeMasterData"];
            GameManager.Instance.RequestGameStart(episode.DramaId, episode.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
        }
    }
}
