/*
 * Connects the game to two ad networks, Tapjoy and Unity Ads, and picks weighted in-house ads.
 * Init registers Tapjoy event handlers and starts Unity Monetization. Rewarded-video and offerwall
 * requests keep their success and failure callbacks in fields, and the network events fire them
 * later. A new request overwrites the stored callbacks before earlier ones have run. Tapjoy
 * requests go only through while isTapjoyConnected is set, which HandleConnectSuccess does.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TapjoyUnity;
using UnityEngine.Monetization;

namespace QuavoTo
{
    /// <summary>
    /// アド管理
    /// </summary>
    public class AdManager : SingletonMonoBehaviour<AdManager>
    {
        public enum MEDIATION
        {
            NONE,
            TAPJOY,
            UNITYADS,
        }

        private string unityGameId = "YOUR_UNITY_GAME_ID";
        public const string OFFERWALL_PLACEMENT_NAME = "OfferWall";
        public const string REWARD_VIDEO_PLACEMENT_NAME = "rewardedVideo";
        public const string VIDEO_INTERSTITIAL_PLACEMENT_NAME = "video";

        /// <summary>
        /// Offerwall callbacks are set by RequestOfferWall. Success fires when the offerwall
        /// placement is dismissed, and failure fires when the placement request fails.
        /// </summary>
        Action m_offerWallCBSuccess = null;
        Action m_offerWallCBFailed = null;

        /// <summary>
        /// Rewarded-video callbacks are shared by both networks. Tapjoy fires them from the request
        /// and video-complete events, and Unity Ads from HandleShowResult.
        /// </summary>
        Action m_rewardedVideoCBSuccess = null;
        Action m_rewardedVideoCBFailed = null;

        public bool shouldPreload;
        public bool contentIsReadyForPlacement;
        private bool isTapjoyConnected;

        public void Awake()
        {
            // A second AdManager removes only its own component, so Init and the Tapjoy
            // subscriptions are skipped for the duplicate.
            if (this != SingletonMonoBehaviour<AdManager>.Instance)
            {
                Destroy(this);
                return;
            }
            Init();
        }

        public void Init()
        {
            TapjoyInit();
            if(Monetization.isSupported){
                // Unity Ads is started only on platforms where Monetization reports support;
                // elsewhere IsReady is what IsRewardedVideoAvailable reports.
                Monetization.Initialize(unityGameId, false);
            }
        }

        void OnEnable() { }
        void OnDisable() { }

        public static void TrackPurchase(string productId, string currencyCode, double price)
        {
            Tapjoy.TrackPurchase(productId,currencyCode, price);
        }

        /// <summary>
        /// Picks one AdDataList entry whose AtList holds `at`, with odds in proportion to Weight.
        /// It shows a modal if the entry has a PackageName, and otherwise runs cb at once.
        /// </summary>
        public void ShowAdData(string at, Action cb = null)
        {
            int total = 0;
            foreach (var appData in SingletonMonoBehaviour<UserDataManager>.Instance.AdDataList)
            {
                if (appData.AtList.Exists((v) => v == at))
                {
                    total += appData.Weight;
                }
            }

            // Random.Range with ints excludes the max, so total+1 gives 1..total. With weights 3
            // and 5, total is 8: a roll of 1 to 3 picks the first entry and 4 to 8 the second.
            int rnd = UnityEngine.Random.Range(1, total+1);
            int weightSum = 0;

            foreach (var appData in SingletonMonoBehaviour<UserDataManager>.Instance.AdDataList)
            {
                if (appData.AtList.Exists((v) => v == at))
                {
                    weightSum += appData.Weight;
                    if (rnd <= weightSum)
                    {
                        // An entry without a package name still uses up its share of the roll but
                        // shows nothing.
                        if (!string.IsNullOrEmpty(appData.PackageName))
                        {
                            ModalAd.Show(appData, at, cb);
                        }
                        else if (cb != null)
                        {
                            cb();
                        }
                        return;
                    }
                }
            }

            // Reached when no entry matches `at` or every weight is 0. In both cases total is 0,
            // the roll is 1 and weightSum never reaches it.
            if(cb != null){
                cb();
            }
        }

        public bool IsRewardedVideoAvailable(MEDIATION media)
        {
            if(media == MEDIATION.TAPJOY){
                // For Tapjoy only the connection is checked, not whether video content is loaded.
                return this.isTapjoyConnected ;
            }else if(media == MEDIATION.UNITYADS){
                return Monetization.IsReady(REWARD_VIDEO_PLACEMENT_NAME);
            }
            return false;
        }

        public List<MEDIATION> GetMediations()
        {
            return new List<MEDIATION>() { MEDIATION.TAPJOY, MEDIATION.UNITYADS};
        }

        /// <summary>
        /// 動画広告の表示
        /// </summary>
        public void ShowRewardedVideo(MEDIATION media, Action cbSuccess = null, Action cbFailed = null)
        {
            // The callbacks are stored before any branch runs, because the Tapjoy and Unity paths
            // answer later through event handlers that read these fields.
            this.m_rewardedVideoCBFailed = cbFailed;
            this.m_rewardedVideoCBSuccess = cbSuccess;

            if(media == MEDIATION.TAPJOY){
                if (this.isTapjoyConnected)
                {
                    var placement = TJPlacement.CreatePlacement(REWARD_VIDEO_PLACEMENT_NAME);
                    // The Tapjoy result arrives in HandlePlacementRequestSuccess or
                    // HandlePlacementRequestFailure, and a finished video arrives in
                    // HandleOnVideoComplete.
                    placement.RequestContent();
                }
                else
                {
                    if (this.m_rewardedVideoCBFailed != null)
                    {
                        this.m_rewardedVideoCBFailed();
                    }
                }
            }else if(media == MEDIATION.UNITYADS){
                if (Monetization.IsReady(REWARD_VIDEO_PLACEMENT_NAME))
                {
                    ShowAdPlacementContent placement = Monetization.GetPlacementContent(REWARD_VIDEO_PLACEMENT_NAME) as ShowAdPlacementContent;

                    ShowAdCallbacks callbacks = new ShowAdCallbacks ();
                    // The Unity result goes to HandleShowResult, which maps Finished to success
                    // and Skipped or Failed to failure.
                    callbacks.finishCallback = HandleShowResult;

                    placement.Show(callbacks);
                }
                else
                {
                    if (cbFailed != null)
                    {
                        cbFailed();
                    }
                }
            }
            else
            {
                if (cbFailed != null)
                {
                    cbFailed();
                }
            }
        }

        void HandleShowResult (ShowResult result) {
            if (result == ShowResult.Finished) {
                if (this.m_rewardedVideoCBSuccess != null) {
                    this.m_rewardedVideoCBSuccess ();
                }
            } else if (result == ShowResult.Skipped) {
                if (this.m_rewardedVideoCBFailed != null) {
                    this.m_rewardedVideoCBFailed ();
                }
            } else if (result == ShowResult.Failed) {
                if (this.m_rewardedVideoCBFailed != null) {
                    this.m_rewardedVideoCBFailed ();
                }
            }
        }

        public bool IsInterstitialAvailable()
        {
            return false;
        }

        Action cbInterstitialFinished = null;
        public void ShowInterstitial(Action cb = null)
        {
            cbInterstitialFinished = cb;
        }
        
        public void OnNativeExceptionReceivedFromSDK(string message)
        {
        }

        #region "TAPJOY EXAMPLE CALLBACKS"

        /// <summary>
        /// Every handler is added with +=, so each Init call adds the subscriptions again.
        /// </summary>
        void TapjoyInit()
        {
            // Subscribe to Tapjoy's Awarded Currency events.
            Tapjoy.OnAwardCurrencyResponse += HandleAwardCurrencyResponse;
            Tapjoy.OnAwardCurrencyResponseFailure += HandleAwardCurrencyResponseFailure;
            // Subscribe to Tapjoy's Spent Currency events.
            Tapjoy.OnSpendCurrencyResponse += HandleSpendCurrencyResponse;
            Tapjoy.OnSpendCurrencyResponseFailure += HandleSpendCurrencyResponseFailure;
            // Subscribe to Tapjoy's Received Currency events.
            Tapjoy.OnGetCurrencyBalanceResponse += HandleGetCurrencyBalanceResponse;
            Tapjoy.OnGetCurrencyBalanceResponseFailure += HandleGetCurrencyBalanceResponseFailure;
            // Subscribe to Tapjoy's Earned Currency event.
            Tapjoy.OnEarnedCurrency += HandleEarnedCurrency;
            // TJPlacement delegate subscriptions
            TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;
            TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;
            TJPlacement.OnContentReady += HandlePlacementContentReady;
            TJPlacement.OnContentShow += HandlePlacementContentShow;
            TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;
            TJPlacement.OnPurchaseRequest += HandleOnPurchaseRequest;
            TJPlacement.OnRewardRequest += HandleOnRewardRequest;
            TJPlacement.OnVideoComplete += HandleOnVideoComplete;
            Tapjoy.OnConnectSuccess += HandleConnectSuccess;
            Tapjoy.OnConnectFailure += HandleConnectFailure;
        }

        /// <summary>
        /// Offerwall results come back through HandlePlacementRequestFailure on error and
        /// HandlePlacementContentDismiss on close.
        /// </summary>
        public void RequestOfferWall(System.Action cbSuccess = null, System.Action cbFailed = null)
        {
            this.m_offerWallCBSuccess = cbSuccess;
            this.m_offerWallCBFailed = cbFailed;
            if (this.isTapjoyConnected)
            {
                var placement = TJPlacement.CreatePlacement(OFFERWALL_PLACEMENT_NAME);
                placement.RequestContent();
            }
            else
            {
                if (this.m_offerWallCBFailed != null)
                {
                    this.m_offerWallCBFailed();
                }
            }
        }

        public void HandleConnectSuccess()
        {
            this.isTapjoyConnected = true;
            // The Tapjoy user ID comes from DeviceUtil.GetOrCreateUUID.
            Tapjoy.SetUserID(DeviceUtil.GetOrCreateUUID());
        }

    
        public void HandleConnectFailure()
        {
        }

        public void HandleOnVideoComplete(TJPlacement placement)
        {
            if (placement.GetName() == REWARD_VIDEO_PLACEMENT_NAME)
            {
                if (this.m_rewardedVideoCBSuccess != null)
                {
                    this.m_rewardedVideoCBSuccess();
                }
            }
        }

        /// <summary>
        /// Content is shown for both known placements once loaded. A rewarded video with no content
        /// fires the failure callback. An offerwall with no content fires no callback.
        /// </summary>
        public void HandlePlacementRequestSuccess(TJPlacement placement)
        {
            if (placement.IsContentAvailable())
            {
                if (placement.GetName() == OFFERWALL_PLACEMENT_NAME)
                {
                    placement.ShowContent();
                }
                else if (placement.GetName() == REWARD_VIDEO_PLACEMENT_NAME)
                {
                    placement.ShowContent();
                }
            }
            else
            {
                if (placement.GetName() == REWARD_VIDEO_PLACEMENT_NAME)
                {
                    if (this.m_rewardedVideoCBFailed != null)
                    {
                        this.m_rewardedVideoCBFailed();
                    }
                }
            }
        }

        public void HandlePlacementRequestFailure(TJPlacement placement, string error)
        {
            if (placement.GetName() == OFFERWALL_PLACEMENT_NAME)
            {
                if (this.m_offerWallCBFailed != null)
                {
                    this.m_offerWallCBFailed();
                }
            }
            else if (placement.GetName() == REWARD_VIDEO_PLACEMENT_NAME)
            {
                if (this.m_rewardedVideoCBFailed != null)
                {
                    this.m_rewardedVideoCBFailed();
                }
            }
        }

        public void HandlePlacementContentReady(TJPlacement placement)
        {
            // The result of IsContentAvailable is discarded.
            placement.IsContentAvailable();
        }

        public void HandlePlacementContentShow(TJPlacement placement)
        {
        }

        public void HandlePlacementContentDismiss(TJPlacement placement)
        {
            // Rewarded video success comes from HandleOnVideoComplete, not from dismissal, so only
            // the offerwall reports success here.
            this.contentIsReadyForPlacement = false;
            if (placement.GetName() == OFFERWALL_PLACEMENT_NAME)
            {
                if (this.m_offerWallCBSuccess != null)
                {
                    this.m_offerWallCBSuccess();
                }
            }
        }

        private void HandleOnPurchaseRequest(TJPlacement placement, TJActionRequest request, string productId)
        {
            // The action request is marked completed without using productId.
            request.Completed();
        }

        private void HandleOnRewardRequest(TJPlacement placement, TJActionRequest request, string itemId, int quantity)
        {
            // The reward request is marked completed without using itemId or quantity.
            request.Completed();
        }

        // API Requests

        public void HandleAwardCurrencyResponse(string currencyName, int balance)
        {
        }

        public void HandleAwardCurrencyResponseFailure(string error)
        {
        }

        public void HandleGetCurrencyBalanceResponse(string currencyName, int balance)
        {
        }

        public void HandleGetCurrencyBalanceResponseFailure(string error)
        {
        }

        public void HandleSpendCurrencyResponse(string currencyName, int balance)
        {
        }

        public void HandleSpendCurrencyResponseFailure(string error)
        {
        }

        public void HandleEarnedCurrency(string currencyName, int amount)
        {
            // To use Tapjoy's default earned currency alert, use the line below to enable the alert.
            Tapjoy.ShowDefaultEarnedCurrencyAlert();
        }

        #endregion
    }
}
