/*
 * Banner inside ScrollSlider; ScrollSlider calls OnClick when a click lands over it. OnClick
 * pushes the UserClickBehavior record. It then opens the drama page for drama entries, or the
 * drama page and then the episode page for episode entries.
 */
using UnityEngine;

namespace QuavoTo
{
    public class ScrollSliderItem : GNUIComponent
    {
        [SerializeField]
        private RawImageDownloader RawImage;

        public override void Init()
        {
            base.Init();
        }

        public void OnClick()
        {
            if (Data != null)
            {
                if (Data.ContainsKey("UserClickBehavior")) {
                    AnalyticsHelper.PushData((UserClickBehavior)Data["UserClickBehavior"]);
                }
                if (Data.ContainsKey("DramaMasterData"))
                {
                    UIManager.OpenDramaPage(((DramaMasterData)Data["DramaMasterData"]).DramaId);
                }
                // An episode entry opens its drama page before the episode page, in that order.
                if (Data.ContainsKey("EpisodeMasterData"))
                {
                    var episode = (EpisodeMasterData)Data["EpisodeMasterData"];
                    UIManager.OpenDramaPage(episode.DramaId);
                    UIManager.OpenEpisodePage(episode.EpisodeId);
                }
            }
        }
    }
}
