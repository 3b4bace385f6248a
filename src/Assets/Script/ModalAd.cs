/*
 * Shows an advertisement modal. Show opens it unless one is already active, starts downloading the
 * ad image and records a display event, and SetAdData stores the ad that the link button opens.
 * The image stays hidden until the download finishes and is then sized to the parent's width with
 * its aspect ratio kept. The link button opens the ad URL on every click but logs a jump event
 * only once per Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalAd : GNUIModal
    {
        const string BTN_CLOSE = "BtnClose";
        const string BTN_CLOSE2 = "close";
        const string BTN_LINK = "BtnLink";
        const string AD_IMAGE = "AdImage";

        Button BtnClose;
        Button BtnClose2;
        Button BtnLink;
        RawImage AdImage;
        AdData m_data;
        /// <summary>
        /// Placement label passed to Show; it is appended to both the display record and the jump
        /// analytics record.
        /// </summary>
        string m_at;
        /// <summary>
        /// Set after the first jump is logged, so repeated clicks do not log again; Init resets it.
        /// </summary>
        bool isJump;

        public override void Init()
        {
            base.Init();
            Remap();
            if (BtnClose)
                BtnClose.onClick.AddListener(Hide);
            if (BtnClose2)
                BtnClose2.onClick.AddListener(Hide);

            if (BtnLink)
                BtnLink.onClick.AddListener(Jump);

            isJump = false;
        }

        public void Jump()
        {
            // Does nothing until SetAdData has supplied an ad.
            if (m_data != null)
            {
                Application.OpenURL(m_data.Url);
                if (!isJump)
                {
                    // Records are semicolon-joined as package name, event and placement. With the
                    // default empty placement, the record ends in a trailing semicolon.
                    string data = m_data.PackageName + ";jump;" + m_at;
                    MetricsAnalyticsData.PushData("ad", data);
                    isJump = true;
                }
            }
        }

        public override void Remap()
        {
            // Keeps references already found and searches the children only for those still null,
            // so later Remap calls do not search again for buttons already bound.
            BtnClose = BtnClose ?? this.transform.Child<Button>(BTN_CLOSE);
            BtnClose2 = BtnClose2 ?? this.transform.Child<Button>(BTN_CLOSE2);
            BtnLink = BtnLink ?? this.transform.Child<Button>(BTN_LINK);
            AdImage = AdImage ?? this.transform.Child<RawImage>(AD_IMAGE);
        }

        public void SetAdData(AdData data, string at)
        {
            m_data = data;
            m_at = at;
        }

        public void LoadImage(string url)
        {
            // きっちりと消す
            AdImage.transform.gameObject.SetActive(false);

            Dictionary<string, object> param = new Dictionary<string, object>();
            // Options for DownloadTexture; the only entry sets retry to 5.
            param.Add("retry", 5);
            var loading = GlobalSceneManager.ShowLoading(true);
            SingletonMonoBehaviour<DownloadManager>.Instance.DownloadTexture(url, param,
                                                               (tex) =>
                                                               {
                                                                   if (loading != null)
                                                                       loading.Hide();
                                                                   // The modal may have been destroyed while the
                                                                   // download ran. Unity's overloaded null check on
                                                                   // this and on AdImage skips the update in that case,
                                                                   // though the loading indicator has already been
                                                                   // hidden.
                                                                   if (this != null && AdImage != null)
                                                                   {
                                                                       var w = AdImage.transform.parent.transform.GetComponent<RectTransform>().rect.width;
                                                                       // The height keeps the texture's aspect ratio at the
                                                                       // parent's width. For example, a 600-wide parent and
                                                                       // a 1200x800 texture give 600 * 800 / 1200 = 400.
                                                                       var ah = w * tex.height / tex.width;
                                                                       AdImage.transform.gameObject.SetActive(true);

                                                                       AdImage.rectTransform.sizeDelta = new Vector2(w, ah);
                                                                       AdImage.texture = tex;
                                                                   }
                                                               },
                                                               (progress) =>
                                                               {
                                                               },
                                                               () =>
                                                               {
                                                                   // On failure only the loading indicator is hidden;
                                                                   // the image stays inactive.
                                                                   if (loading != null)
                                                                       loading.Hide();
                                                               });
        }
        /// <summary>
        /// 広告モーダル表示
        /// </summary>
        public static void Show(AdData ad, string at = "", Action cb = null)
        {
            // If an ad modal is already open in the game UI, no second one is shown, and cb is
            // called at once instead of being handed to a new modal.
            if (SingletonMonoBehaviour<GameUIManager>.IsInstantiated() && GameUIManager.IsModalActivated(typeof(ModalAd)))
            {
                if (cb != null)
                {
                    cb();
                }
                return;
            }

            ModalAd modal = (ModalAd)GlobalSceneManager.ShowModal<ModalAd>(ModalName.MODAL_AD, null,
                (param) =>
                {
                    if (cb != null)
                    {
                        cb();
                    }
                });

            // LoadImage uses the URL passed to it, so running it before SetAdData does not matter.
            // m_data is set within this same call, so Jump can find it.
            if(modal != null)
            {
                modal.LoadImage(ad.Image);
                modal.SetAdData(ad, at);
                string data = ad.PackageName + ";disp;" + at;
                MetricsAnalyticsData.PushData("ad", data);
            }
        }
    }
}
