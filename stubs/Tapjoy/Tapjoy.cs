// Stand-in for the Tapjoy SDK (TapjoyUnity): connected from the start; every placement has content ready; showing it
// shows nothing, plays it to its end and dismisses it, each event on a later frame. No currency is ever earned.
using System;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        private static Action s_onConnectSuccess;

        /// <summary>
        /// None of these events, nor OnConnectFailure, is ever raised in this stub, unlike the SDK.
        /// </summary>
        public static event Action<string, int> OnAwardCurrencyResponse;
        public static event Action<string> OnAwardCurrencyResponseFailure;
        public static event Action<string, int> OnSpendCurrencyResponse;
        public static event Action<string> OnSpendCurrencyResponseFailure;
        public static event Action<string, int> OnGetCurrencyBalanceResponse;
        public static event Action<string> OnGetCurrencyBalanceResponseFailure;
        public static event Action<string, int> OnEarnedCurrency;
        public static event Action OnConnectFailure;

        // The SDK is connected already: a new subscriber hears so on the next frame.
        public static event Action OnConnectSuccess
        {
            add
            {
                s_onConnectSuccess += value;
                StandIn.Later(value);
            }
            remove
            {
                s_onConnectSuccess -= value;
            }
        }

        public static string UserId { get; private set; }

        public static void SetUserID(string userId)
        {
            UserId = userId;
        }

        public static void TrackPurchase(string productId, string currencyCode, double productPrice)
        {
            // Only logs here. The SDK reports the purchase to Tapjoy's servers.
            Debug.Log("Tapjoy: track purchase " + productId + " " + productPrice + " " + currencyCode);
        }

        /// <summary>
        /// Empty here. The SDK shows the user an alert for currency just earned.
        /// </summary>
        public static void ShowDefaultEarnedCurrencyAlert()
        {
        }
    }

    public class TJActionRequest
    {
        /// <summary>
        /// Both are empty here. In the SDK they tell Tapjoy that the requested action has finished
        /// or been cancelled.
        /// </summary>
        public void Completed()
        {
        }

        public void Cancelled()
        {
        }
    }

    public class TJPlacement
    {
        public static event Action<TJPlacement> OnRequestSuccess;
        public static event Action<TJPlacement, string> OnRequestFailure;
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentShow;
        public static event Action<TJPlacement> OnContentDismiss;
        public static event Action<TJPlacement, TJActionRequest, string> OnPurchaseRequest;
        public static event Action<TJPlacement, TJActionRequest, string, int> OnRewardRequest;
        public static event Action<TJPlacement> OnVideoComplete;

        private readonly string m_name;
        private bool m_contentAvailable;

        private TJPlacement(string name)
        {
            m_name = name;
        }

        public static TJPlacement CreatePlacement(string placementName)
        {
            return new TJPlacement(placementName);
        }

        public string GetName()
        {
            return m_name;
        }

        public bool IsContentAvailable()
        {
            return m_contentAvailable;
        }

        public void RequestContent()
        {
            StandIn.Later(() =>
            {
                m_contentAvailable = true;
                Raise(OnRequestSuccess);
                Raise(OnContentReady);
            });
        }

        public void ShowContent()
        {
            if (!m_contentAvailable)
            {
                return;
            }
            m_contentAvailable = false;
            Debug.Log("Tapjoy: placement " + m_name + " shown (nothing to see)");
            StandIn.Later(() =>
            {
                Raise(OnContentShow);
                Raise(OnVideoComplete);
                Raise(OnContentDismiss);
            });
        }

        private void Raise(Action<TJPlacement> handler)
        {
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
