/*
 * Handles clicks on a banner loaded by DramaGroup. It first pushes the UserClickBehavior record to
 * analytics. It then opens the drama page for drama entries, or the drama page and then the
 * episode page for episode entries.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class DramaGroupItem : GNUIComponent
    {
        [SerializeField]
        private MaskImageDownloader MaskImage;

        public void onClick()
        {
            if (Data != null)
            {
                if (Data.ContainsKey("UserClickBehavior"))
                {
                    AnalyticsHelper.PushData((UserClickBehavior)Data["UserClickBehavior"]);
                }
                if (Data.ContainsKey("DramaMasterData"))
                {
                    UIManager.OpenDramaPage(((DramaMasterData)Data["DramaMasterData"]).DramaId);
                }
                // If both master-data keys were present, both branches would run and the drama
                // page would be opened twice.
                if (Data.ContainsKey("EpisodeMasterData"))
                {
                    var episode = (EpisodeMasterData)Data["EpisodeMasterData"];
                    UIManager.OpenDramaPage(episode.DramaId);
                    UIManager.OpenEpisodePage(episode.EpisodeId);
                }
            }
        }

        public override void Init()
        {
            base.Init();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
        }
    }
}
