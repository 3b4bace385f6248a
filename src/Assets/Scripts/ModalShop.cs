/*
 * Runs the shop modal: a tabbed list of purchasable and exchangeable products, a separate deal
 * slot, and live currency counters. Init makes this the only active shop by hiding any earlier
 * one. It then rebinds UI references by child name through Remap and wires up the tab toggles and
 * close buttons. ExecuteAfterOneFrame makes sure shop product data is loaded and selects the tab
 * named in Data. Each tab selection rebuilds both Content and DealWrap from MasterDataManager's
 * product lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Linq;
using QuavoTo;
using UnityEngine.Events;

namespace QuavoTo
{
    public class ModalShop : GNUIModal
    {

        /// <summary>
        /// Points to the most recently initialised shop. A new shop hides the one referenced here
        /// before replacing it, and OnDestroy clears the reference only if it still points to that
        /// object.
        /// </summary>
        public static ModalShop instance;

        // UI objects
        List<Transform> ItemObjList {
            // Returns only the direct children of Content, including inactive ones, by filtering
            // all descendants on their parent.
            get {
                return Content.GetComponentsInChildren<Transform>(true).Where(c => c.transform.parent == Content).ToList();
            }
        }
        /// <summary>
        /// These are the child names Remap looks up. The tab constants must also match the toggle
        /// GameObject names, because SetTab and LoadItems compare against toggle.name.
        /// </summary>
        private const string CONTENT = "Content";
        private const string DEAL_WRAP = "DealWrap";
        private const string NAV_TAB = "NavTab";

        private const string TAB_COINS = "coinsToggle";
        private const string TAB_RUBIES = "rubiesToggle";
        private const string TAB_TICKETS = "ticketsToggle";

        private const string COINS_COUNTER = "coinsCounter";
        private const string TICKETS_COUNTER = "ticketsCounter";
        private const string RUBIES_COUNTER = "rubiesCounter";

        private const string BTN_CLOSE = "BtnClose";
        private const string BTN_BLOCK = "block";
        private const string BTN_TAPJOY = "BtnTapjoy";

        [SerializeField] Transform Content;
        [SerializeField] Transform DealWrap;
        [SerializeField] ToggleGroup NavBar;


        [SerializeField] Text CoinsCounter;
        [SerializeField] Text TicketsCounter;
        [SerializeField] Text RubiesCounter;
        [SerializeField] Button BtnClose;
        /// <summary>
        /// These two are not serialised, so Remap is the only thing that sets them.
        /// </summary>
        Button BtnTapjoy;
        Button BtnBlock;

        /// <summary>
        /// Built in ExecuteAfterOneFrame and passed to every item through AddItem. When an item
        /// reports an activity, the counters refresh and then any onActivity callback supplied in
        /// Data runs.
        /// </summary>
        private System.Action m_OnActivity = null;

        public override void Init()
        {
            // Hides a shop that is still open, so that only one shop is active at a time.
            if (instance)
            {
                instance.Hide();
            }
            instance = this;

            base.Init();
            // Sets the back-button override to FALSE while the shop is open. Both close paths
            // reset it to DISABLED before hiding.
            GlobalSceneManager.overrideBackHidingModals = GlobalSceneManager.HidingModalsOverride.FALSE;
            Remap();
            ClearObjects();
            Refresh();
            // Each toggle calls OnTabChange on every value change, including being switched off.
            // OnTabChange ignores the off event, so only the newly selected tab reloads.
            NavBar.GetToggles().ForEach((T) =>
            {
                T.onValueChanged.AddListener((a) => OnTabChange(T));
            });

            BtnClose.onClick.AddListener(() =>
            {
                GlobalSceneManager.overrideBackHidingModals = GlobalSceneManager.HidingModalsOverride.DISABLED;
                Hide();
            });
            BtnBlock.onClick.AddListener(() => {
                GlobalSceneManager.overrideBackHidingModals = GlobalSceneManager.HidingModalsOverride.DISABLED;
                Hide();
            }
            );
            BtnTapjoy.onClick.AddListener(TapJoy);
        }

        /// <summary>
        /// Overwrites the serialised references with named children of this transform. The prefab's
        /// child names, not the inspector assignments, decide what gets bound.
        /// </summary>
        public override void Remap()
        {
            Content = transform.Child(CONTENT);
            DealWrap = transform.Child(DEAL_WRAP);
            NavBar = transform.Child<ToggleGroup>(NAV_TAB);

            CoinsCounter = transform.Child<Text>(COINS_COUNTER);
            TicketsCounter = transform.Child<Text>(TICKETS_COUNTER);
            RubiesCounter = transform.Child<Text>(RUBIES_COUNTER);
            BtnClose = transform.Child<Button>(BTN_CLOSE);
            BtnBlock = transform.Child<Button>(BTN_BLOCK);
            BtnTapjoy = transform.Child<Button>(BTN_TAPJOY);

        }

        // Update is called once per frame
        void Update()
        {
            // wait for load game finish to init list
            if (UserDataManager.Instance.UserStatus == null) return;
            // Query values every frame
            Refresh();
        }
        /// <summary>
        /// Copies the point, ruby and ticket totals from UserStatus into the three counters. Update
        /// calls it every frame once UserStatus exists, and m_OnActivity calls it after item
        /// activities.
        /// </summary>
        public void Refresh()
        {
            CoinsCounter.text = UserDataManager.Instance.UserStatus.Point.ToString();
            RubiesCounter.text = UserDataManager.Instance.UserStatus.Ruby.ToString();
            TicketsCounter.text = UserDataManager.Instance.UserStatus.TicketNum.ToString();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            // Kept in a field so that AddItem can attach it to every item loaded later.
            m_OnActivity = () =>
            {
                Refresh();
                if (Data != null && Data.ContainsKey("onActivity"))
                {
                    ((System.Action)Data["onActivity"])();
                }
            };
            // Maps the Data["tab"] values "ruby", "ticket" and "point" to their toggles. Any other
            // value, or a missing key, leaves the tab selection as it is.
            void loadShop()
            {
                if (Data != null && Data.ContainsKey("tab"))
                {
                    string DataTab = (string)Data["tab"];
                    Debug.Log("DATA_TAB: " + DataTab);
                    if (string.Equals(DataTab, "ruby"))
                    {
                        SetTab(ModalShop.TAB_RUBIES);
                    }
                    else if (string.Equals(DataTab, "ticket"))
                    {
                        SetTab(ModalShop.TAB_TICKETS);
                    }
                    else if (string.Equals(DataTab, "point"))
                    {
                        SetTab(ModalShop.TAB_COINS);
                    }
                }
            }
            // Product data is requested from the API only while PurchaseManager is not yet
            // initialised. Otherwise loadShop runs at once.
            RequestShopProduct(loadShop);
            // The header is shown only when Data has "showHeader" set to true. A missing key or a
            // null Data means no header.
            bool showheader = Data != null && Data.ContainsKey("showHeader") && (bool)Data["showHeader"];
            if (showheader)
            {
                ShopHeader.Show(transform);
            }
        }

        public void SetTab(string toggleName)
        {
            Debug.Log("Setting tab:" + toggleName);
            // Finds the toggle by GameObject name. An unknown name does nothing.
            Toggle tog = NavBar.GetToggles().FirstOrDefault((t) => t.name == toggleName);
            if (tog)
            {
                tog.isOn = true; // this triggers OnTabChange
            }
        }
        public void OnTabChange(Toggle toggle)
        {
            // Skips the deselect event the previous tab fires when the toggle group switches, so
            // items load once per switch.
            if (!toggle.isOn) return;
            Debug.Log("OnTabChange: " + toggle.name);
            LoadItems(toggle.name);
        }
        /// <summary>
        /// OnError is passed through to the API request only. When no request is needed, OnFinish
        /// runs synchronously.
        /// </summary>
        private void RequestShopProduct(System.Action OnFinish, System.Action OnError = null)
        {
            if (!PurchaseManager.Instance.IsInitialized())
            {
                ApiManager.Instance.RequestShopProduct(OnFinish, OnError);
            }
            else
            {
                OnFinish();
            }
        }
        /// <summary>
        /// Empties both the product list and the deal slot.
        /// </summary>
        private void ClearObjects()
        {
            Content.DestroyChildren();
            DealWrap.DestroyChildren();
        }

        /// <summary>
        /// When true, the coins tab shows a placeholder deal. The ruby and ticket tabs then fall
        /// back to their first product as the deal if no product is flagged.
        /// </summary>
        bool showFirstDeal = true;

        /// <summary>
        /// Wraps data in a one-entry dictionary under paramName and adds the shared onActivity
        /// callback when it exists. It then loads the prefab into DealWrap or Content. A deal
        /// clears DealWrap first, so only the last deal added stays visible.
        /// </summary>
        private void AddItem<T>(string prefab, string paramName, object data, bool isDeal = false) where T : GNUIComponent
        {
            Dictionary<string, object> passInDict = new Dictionary<string, object> { { paramName , data} };
            if (m_OnActivity != null) passInDict["onActivity"] = m_OnActivity;
            if (isDeal)
            {
                DealWrap.DestroyChildren();
            }
            GNUIManager.LoadUIBase<T>(prefab, isDeal ? DealWrap : Content, passInDict);
        }
        private void LoadItems(string TabType)
        {
            // Both containers, including the deal slot, are emptied before every tab load.
            ClearObjects();
            switch (TabType)
            {
                case TAB_COINS:
                    {
                        List<ExchangeProductMasterData> exchangeProductsData = MasterDataManager.Instance.ShopProductResponseData.ExchangeProductList;
                        if (exchangeProductsData == null)
                        {
                            Debug.LogWarning("ExchangeProductPointList is null");
                            break;
                        }

                        // The placeholder deal is loaded with null data under the key "dummy".
                        if (showFirstDeal)
                        {
                            // select nothing (dummy) for deal
                            AddItem<ExchangeProductItem>(ENGINE_V1_COMPONENT.SHOP_DEAL_POINT_ITEM, "dummy", null, true);
                        }

                        // The prefab is chosen by AssetGroupId. Exchange products with any other
                        // group id get no item.
                        exchangeProductsData.ForEach((productData) =>
                        {
                            if (productData.AssetGroupId == (int)ASSET_GROUP_ID.RUBY)
                            {
                                AddItem<ExchangeProductItem>(ENGINE_V1_COMPONENT.SHOP_EXCHANGE_RUBY_ITEM, "ExchangeProductMasterData", productData);
                            }
                            else if (productData.AssetGroupId == (int)ASSET_GROUP_ID.TICKET)
                            {
                                AddItem<ExchangeProductItem> (ENGINE_V1_COMPONENT.SHOP_EXCHANGE_TICKET_ITEM, "ExchangeProductMasterData", productData);
                            }
                            else if (productData.AssetGroupId == (int)ASSET_GROUP_ID.POINT)
                            {
                                AddItem<ExchangeProductItem>(ENGINE_V1_COMPONENT.SHOP_EXCHANGE_COIN_ITEM, "ExchangeProductMasterData", productData);
                            }
                        });
                        break;
                    }
                case TAB_TICKETS:
                case TAB_RUBIES:
                    {
                        List<ShopProductMasterData> productsData = MasterDataManager.Instance.ShopProductResponseData.ProductList;
                        if (productsData == null)
                        {
                            Debug.LogWarning("ProductOthersList is null");
                            break;
                        }
                        // Narrows the shared product list to the asset group of the selected tab.
                        if (TabType == TAB_TICKETS) productsData = productsData.Where((p) => p.AssetGroupId == (int)ASSET_GROUP_ID.TICKET).ToList();
                        if (TabType == TAB_RUBIES) productsData = productsData.Where((p) => p.AssetGroupId == (int)ASSET_GROUP_ID.RUBY).ToList();
                        // Products for which PurchaseManager returns no store product are skipped
                        // entirely, including as deal candidates.
                        productsData.ForEachWithIndex((productData, idx) =>
                        {
                            if (PurchaseManager.Instance.GetProduct(productData.Sku) != null)
                            {
                                if (productData.AssetGroupId == (int)ASSET_GROUP_ID.RUBY)
                                {
                                    AddItem<ShopProductItem>(ENGINE_V1_COMPONENT.SHOP_RUBY_ITEM, "ShopProductMasterData", productData);
                                    // Example: with three ruby products, none flagged DealFlg, and
                                    // showFirstDeal true, only idx 0 is also placed in DealWrap.
                                    // If the second product is flagged, only it becomes the deal.
                                    // If several are flagged, the last one remains, because each
                                    // deal clears DealWrap. If the product at idx 0 has no store
                                    // product, no fallback deal appears.
                                    if (productData.DealFlg || (showFirstDeal && !productsData.Any((pData) => pData.DealFlg) && idx == 0))
                                    {
                                        AddItem<ShopProductItem>(ENGINE_V1_COMPONENT.SHOP_DEAL_RUBY_ITEM, "ShopProductMasterData", productData, true);
                                    }
                                }
                                else if (productData.AssetGroupId == (int)ASSET_GROUP_ID.TICKET)
                                {
                                    AddItem<ShopProductItem>(ENGINE_V1_COMPONENT.SHOP_TICKET_ITEM, "ShopProductMasterData", productData);
                                    if (productData.DealFlg || (showFirstDeal && !productsData.Any((pData) => pData.DealFlg) && idx == 0))
                                    {
                                        AddItem<ShopProductItem>(ENGINE_V1_COMPONENT.SHOP_DEAL_TICKET_ITEM, "ShopProductMasterData", productData, true);
                                    }
                                }
                            }
                        });
                        break;
                    }
            }
        }

        /// <summary>
        /// Shows a loading overlay, opens the ad offer wall, and after it completes re-fetches the
        /// user status from the API. The overlay is hidden whether either request succeeds or
        /// fails.
        /// </summary>
        public void TapJoy()
        {
            GNUIBase loading = GlobalSceneManager.ShowLoading();
            AdManager.Instance.RequestOfferWall(() =>
            {
                ApiManager.Instance.RequestUserStatus(() =>
                {
                    if (loading != null) loading.Hide();
                }, () =>
                {
                    if (loading != null) loading.Hide();
                });

            }, () =>
            {
                if (loading != null) loading.Hide();
            });
        }

        void OnDestroy()
        {
            // Clears the static reference only when it still points to this shop, so a newer shop
            // is not cleared.
            if (instance == this) instance = null;
        }
    }
}
