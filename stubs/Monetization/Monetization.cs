// Stand-in for Unity Ads (UnityEngine.Monetization): once initialised every placement is ready; showing an ad shows
// nothing and reports on the next frame that it finished.

namespace UnityEngine.Monetization
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public delegate void ShowAdFinishCallback(ShowResult finishState);

    public class ShowAdCallbacks
    {
        public ShowAdFinishCallback finishCallback;
    }

    public class PlacementContent
    {
        internal PlacementContent(string placementId)
        {
            this.placementId = placementId;
        }

        public string placementId { get; private set; }
        public bool ready { get { return Monetization.isInitialized; } }
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        internal ShowAdPlacementContent(string placementId) : base(placementId)
        {
        }

        public void Show(ShowAdCallbacks callbacks = null)
        {
            Debug.Log("Monetization: ad " + placementId + " shown (nothing to see)");
            ShowAdFinishCallback finish = callbacks == null ? null : callbacks.finishCallback;
            if (finish != null)
            {
                StandIn.Later(() => finish(ShowResult.Finished));
            }
        }
    }

    public static class Monetization
    {
        /// <summary>
        /// Fixed true here; in Unity Ads it is true only on supported platforms.
        /// </summary>
        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            // Set at once, with gameId and testMode ignored, whereas Unity Ads initialises
            // asynchronously.
            isInitialized = true;
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized;
        }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            return isInitialized ? new ShowAdPlacementContent(placementId) : null;
        }
    }
}
