/*
 * Drives a loading window that shows a percent label, a progress slider and an optional
 * downloaded-size label, plus a spinner object that can be swapped in for the bar. Init resolves
 * the child widgets and resets the display to 0%.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class LoadingUI : GNUIGameWindow
    {
        [SerializeField] private Text DataSize;
        private const string PERCENT_TEXT = "PercentText";
        private const string DATA_SIZE = "DataSize";
        private const string PROGRESS_BAR = "ProgressBar";
        private const string LOADING_OBJ = "LoadingAnimatedObj";
        [SerializeField] private Text PercentText;
        [SerializeField] private Slider ProgressBar;
        [SerializeField] private GameObject LoadingObj;

        void Start()
        {
        }

        /// <summary>
        /// The spinner and the bar are mutually exclusive: each switch method activates one and
        /// hides the other, and skips whichever is missing.
        /// </summary>
        private void SwitchProgressBar()
        {
            if (LoadingObj)
            {
                LoadingObj.SetActive(false);
            }

            if (ProgressBar)
            {
                ProgressBar.gameObject.SetActive(true);
            }
        }

        private void SwitchLoadingAnimation()
        {
            if (LoadingObj)
            {
                LoadingObj.SetActive(true);
            }

            if (ProgressBar)
            {
                ProgressBar.gameObject.SetActive(false);
            }
        }

        public override void Init()
        {
            base.Init();

            Remap();


            Progress(0);
        }

        public override void Remap()
        {
            DataSize = transform.Child<Text>(DATA_SIZE, true);
            PercentText = transform.Child<Text>(PERCENT_TEXT, true);
            ProgressBar = transform.Child<Slider>(PROGRESS_BAR, true);
            // The spinner child is optional, so LoadingObj stays unassigned when it is absent.
            if (transform.Child(LOADING_OBJ, true))
            {
                LoadingObj = transform.Child(LOADING_OBJ, true).gameObject;
            }

        }

        /// <summary>
        /// Sizes arrive in kilobytes and are shown in megabytes to two decimals; for example, kb
        /// 1536 and total 10240 give "1.5MB / 10MB".
        /// </summary>
        public void DataProgress(int kb, int total)
        {
            if (DataSize)
            {
                var label = Math.Round(kb / 1024.0f, 2) + "MB / " + Math.Round(total / 1024f, 2) + "MB";
                DataSize.SetText(label);
            }
        }

        /// <summary>
        /// rate is treated as a fraction of 1. The label floors rather than rounds, so 0.999 shows
        /// 99%.
        /// </summary>
        public void Progress(float rate)
        {
            PercentText.text = Mathf.FloorToInt(rate * 100.0f) + "%";
            ProgressBar.value = rate;
        }
    }
}
