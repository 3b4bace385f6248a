/*
 * Shows one purchasable shop product and buys it through PurchaseManager. Init blanks the texts
 * after Remap binds the child components by name, hooks up the click and earn-points buttons and
 * hides the deal ribbon. ExecuteAfterOneFrame fills the texts from the ShopProductMasterData entry
 * in Data and prefers the store's localized price. A click starts BuyConsumable with the product's
 * Sku behind a loading overlay, then shows a completion or failure message.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ShopProductItem : GNUIComponent
    {
        private const string DEAL_TEXT = "DealTitle";
        private const string TITLE_TEXT = "TitleText";
        private const string DESC_TEXT = "DescText";
        private const string PRICE_TEXT = "PriceText";
        private const string PRICE_TEXT_PRO = "PriceTextPro";
        private const string DEAL_RIBBON = "DealRibbon";
        private const string POINTS_TEXT = "PointsText";
        private const string BTN_GET_POINTS = "BtnGetPoints";

        [SerializeField]
        private Button m_Button;
        [SerializeField]
        private Text m_dealTitle;
        [SerializeField]
        private Text m_Title;
        [SerializeField]
        private Text m_Description;
        [SerializeField]
        private Text m_Price;
        [SerializeField]
        private Text m_Points;
        [SerializeField]
        private GameObject DealRibbon;
        [SerializeField]
        private Button BtnEarnPoints;

        public override void Init()
        {
            base.Init();

            this.Remap();

            // The texts start empty. The points text is not cleared here; Remap sets it from the
            // current Point.
            this.SetTitle("");
            this.SetDescription("");
            this.SetPrice("");
            this.SetDealTitle("");
        }

        /// <summary>
        /// Each lookup by child name fills only a field left empty in the inspector. The ribbon
        /// lookup applies ?. to the Child result, so a null result leaves the ribbon field null.
        /// </summary>
        public override void Remap()
        {
            this.m_dealTitle = this.m_dealTitle ?? this.transform.Child<Text>(DEAL_TEXT);
            this.m_Title = this.m_Title ?? this.transform.Child<Text>(TITLE_TEXT);
            this.m_Description = this.m_Description ?? this.transform.Child<Text>(DESC_TEXT);
            this.m_Price = this.m_Price ?? this.transform.Child<Text>(PRICE_TEXT);
            this.m_Points = this.m_Points ?? this.transform.Child<Text>(POINTS_TEXT);
            this.DealRibbon = this.DealRibbon ?? this.transform.Child(DEAL_RIBBON)?.gameObject;
            this.m_Button = this.m_Button ?? this.GetComponent<Button>();
            m_Button?.onClick.AddListener(this.OnClick);

            this.BtnEarnPoints = this.BtnEarnPoints ?? this.transform.Child<Button>(BTN_GET_POINTS);

            // The earn-points button is wired only when a ModalShop instance exists at the time
            // Remap runs.
            if (ModalShop.instance != null)
            {
                this.BtnEarnPoints?.onClick.AddListener(ModalShop.instance.TapJoy);
            }

            if (this.DealRibbon != null)
            {
                this.DealRibbon.SetActive(false);
            }
            // The points text shows Point as a plain integer string at remap time, and nothing
            // here updates it afterwards.
            this.m_Points?.SetText(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point.ToString());
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            // The entry must be present and non-null before it is cast and shown.
            if (this.Data != null && this.Data.ContainsKey("ShopProductMasterData") && this.Data["ShopProductMasterData"] != null)
            {
                var spmd = (ShopProductMasterData)this.Data["ShopProductMasterData"];
                this.SetShopProductMasterData(spmd);
            }
        }

        public void OnClick()
        {

            // A missing product entry logs a warning and returns before any loading overlay is
            // shown.
            if (this.Data.ContainsKey("ShopProductMasterData") == false)
            {
                Debug.LogWarning("ShopProductMasterData is missing");
                return;
            }
            var spmd = (ShopProductMasterData)this.Data["ShopProductMasterData"];

            var loading = GlobalSceneManager.ShowLoading();
            SingletonMonoBehaviour<PurchaseManager>.Instance.BuyConsumable(spmd.Sku
                , cbSuccess: () =>
                {
                    if (loading != null) loading.Hide();
                    // onActivity runs only from the message's OK callback, not at the moment the
                    // purchase succeeds.
                    GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PURCHASE_COMPLETE")
                        , cbOk:() =>
                        {
                            if (this.Data.ContainsKey("onActivity"))
                            {
                                ((System.Action)this.Data["onActivity"])();
                            }
                        });
                    
                }
                , cbFailed: ()=>
                {
                    if (loading != null) loading.Hide();
                    GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PURCHASE_FAILED"));
                }
                );
        }

        /// <summary>
        /// Same flow as OnClick, but sends the ShopProductMasterData to
        /// ApiManager.RequestDummyPurchase instead of going through PurchaseManager.
        /// </summary>
        private void RequestPurchase(ShopProductMasterData spmd)
        {

            var loading = GlobalSceneManager.ShowLoading();
            SingletonMonoBehaviour<ApiManager>.Instance.RequestDummyPurchase(spmd,
                cbSuccess: () =>
                {
                    if(loading != null) loading.Hide();
                    GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PURCHASE_COMPLETE")
                        , cbOk: () =>
                        {
                            if (this.Data.ContainsKey("onActivity"))
                            {
                                ((System.Action)this.Data["onActivity"])();
                            }
                        });
                },
                cbFailed: () =>
                {
                    if (loading != null) loading.Hide();
                    GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PURCHASE_FAILED"));
                }
            );
        }
        public void SetShopProductMasterData(ShopProductMasterData spmd)
        {
            this.SetDealTitle(spmd.Title);
            // The title shows the base count plus the bonus: Num 100 and Bonus 20 give "x120".
            this.SetTitle(string.Format("x{0}", spmd.Num+ spmd.Bonus));
            this.SetDescription(spmd.Description);
            Product product = SingletonMonoBehaviour<PurchaseManager>.Instance.GetProduct(spmd.Sku);
            // When PurchaseManager has a Product for the Sku, its localized price string is shown;
            // otherwise the Price from master data is shown.
            this.SetPrice(product != null ? product.metadata.localizedPriceString : spmd.Price);
        }

        public void SetDealTitle(string title)
        {
            // Each setter skips its write when the text component is missing or destroyed, using
            // Unity's object truth test.
            if (this.m_dealTitle)
            {
                m_dealTitle.text = title;
            }
        }

        public void SetTitle(string title)
        {
            if (this.m_Title)
            {
                m_Title.text = title;
            }
        }

        public void SetDescription(string desc)
        {
            if (this.m_Description)
            {
                this.m_Description.text = desc;
            }
        }

        public void SetPrice(string price)
        {
            if (this.m_Price)
            {
                this.m_Price.text = price;
            }
        }
    }
}
