/*
 * Sends search requests once the input text has stopped changing. Each frame, Update compares the
 * text with the last value it saw. A change restarts a 0.1-second countdown and marks a search as
 * pending. When the countdown has passed, a search is pending and no request is in flight, the
 * non-empty text is sent, and on success SearchScreen reloads its results.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class SearchPageHeader : GNUIHeader
    {
        [SerializeField]
        private Text InputText;

        private GameObject DramaHistoryContent;
        private string PreviousText;
        /// <summary>
        /// Seconds left before a pending search may be sent; Update counts it down and stops once
        /// it goes below zero.
        /// </summary>
        private float requestMargin;
        private const float MARGIN = 0.1f;
        private bool Dirty;
        /// <summary>
        /// True while a search request is in flight, which holds back further requests.
        /// </summary>
        private bool IsRequesting;

        // Use this for initialization
        void Start()
        {
            requestMargin = MARGIN;
            PreviousText = InputText.text;
            Dirty = false;
        }

        public void OnBack()
        {
            UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
        }

        public void Update()
        {
            // Example: typing stops, and after about 0.1 seconds of unchanged text the countdown
            // goes negative and the search is sent on the next frame.
            if (requestMargin < 0 && Dirty && !IsRequesting)
            {
                // Clearing the pending flag means the search runs once even while the countdown
                // keeps running below zero.
                requestMargin = 0;
                Dirty = false;

                // Empty text clears the pending flag without sending a request.
                if (!string.IsNullOrEmpty(InputText.text))
                {
                    IsRequesting = true;
                    ApiManager.Instance.RequestDramaSearch(InputText.text, () =>
                    {
                        IsRequesting = false;
                        ((SearchScreen)UIManager.FindScreen("Prefabs/Screens/SearchScreen")).ClearAndLoadResult();
                    }, () =>
                    {
                        IsRequesting = false;
                    });                    
                }
            }

            // A change made while a request is in flight is still marked as pending, so it is sent
            // after the current request finishes.
            if (!String.Equals(PreviousText, InputText.text))
            {
                requestMargin = MARGIN;
                PreviousText = InputText.text;
                Dirty = true;
            };         

            // The countdown stops at the first negative value, which keeps the send condition true
            // until a search goes out.
            if(requestMargin>=0)
                requestMargin-=Time.deltaTime;
        }
    }
}
