/*
 * Runs in-app purchases through Unity IAP on a singleton. InitializePurchasing registers each shop
 * SKU as consumable and starts store setup; OnInitialized stores the controller and extension
 * provider in static fields that later calls check first. A purchase stores one success/failure
 * callback pair and starts the store flow. ProcessPurchase then sends the receipt to ApiManager
 * and leaves the transaction pending until CompleteReceipt confirms it. Only one callback pair is
 * held, so starting a second purchase replaces the first purchase's callbacks.
 */
using UnityEngine.Purchasing;
using UnityEngine;

namespace QuavoTo
{
    public class PurchaseManager : SingletonMonoBehaviour<PurchaseManager>, IStoreListener
    {
        /// <summary>
        /// Both fields are set only in OnInitialized, and IsInitialized needs both of them.
        /// </summary>
        private static IStoreController m_StoreController;
        private static IExtensionProvider m_StoreExtensionProvider;

        /// <summary>
        /// Set by BuyProductID and read later, when the store or the API answers, by
        /// ProcessPurchase and OnPurchaseFailed.
        /// </summary>
        private System.Action cbPurchaseSuccess = null;
        private System.Action cbPurchaseFailed = null;

        public void Awake()
        {
            if (this != SingletonMonoBehaviour<PurchaseManager>.Instance)
            {
                Destroy(this);
                return;
            }
        }

        void Start()
        {

        }

        public void InitializePurchasing()
        {
            // すでに初期化済みで、もう一度しようとしているのであれば、ここでリターン
            if (IsInitialized())
            {
                return;
            }

            try
            {
                // MasterDataManager.ShopProductResponseData must already hold the product list;
                // any exception in building the configuration is only logged. Initialisation
                // finishes asynchronously through OnInitialized or OnInitializeFailed.
                var module = StandardPurchasingModule.Instance();

                var builder = ConfigurationBuilder.Instance(module);

                foreach (ShopProductMasterData product in SingletonMonoBehaviour<MasterDataManager>.Instance.ShopProductResponseData.ProductList)
                {
                    // Every SKU is registered as Consumable, whichever Buy method is used later.
                    builder.AddProduct(product.Sku, ProductType.Consumable);
                }

                UnityPurchasing.Initialize(this, builder);
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        public bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        /// <summary>
        /// 指定した商品IDの商品情報を取得
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public UnityEngine.Purchasing.Product GetProduct(string productId)
        {
            if (IsInitialized() == true)
            {
                // Returns null when the store is not initialised or the product is unknown or
                // unavailable.
                UnityEngine.Purchasing.Product product = m_StoreController.products.WithID(productId);
                if (product != null && product.availableToPurchase == true)
                {
                    return product;
                }
            }

            return null;
        }

        /// <summary>
        /// 消耗品を指定購入を行う
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="cbSuccess"></param>
        /// <param name="cbFailed"></param>
        public void BuyConsumable(string productId, System.Action cbSuccess, System.Action cbFailed)
        {
            // Consumable, non-consumable and subscription purchases all follow the same path, so
            // the product type comes only from registration during initialisation.
            BuyProductID(productId, cbSuccess, cbFailed);
        }

        /// <summary>
        /// 非消耗品を指定購入を行う
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="cbSuccess"></param>
        /// <param name="cbFailed"></param>
        public void BuyNonConsumable(string productId, System.Action cbSuccess, System.Action cbFailed)
        {
            BuyProductID(productId, cbSuccess, cbFailed);
        }

        /// <summary>
        /// 定期購入を指定購入を行う
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="cbSuccess"></param>
        /// <param name="cbFailed"></param>
        public void BuySubscription(string productId, System.Action cbSuccess, System.Action cbFailed)
        {
            BuyProductID(productId, cbSuccess, cbFailed);
        }

        /// <summary>
        /// 失敗・成功するとコールバックを呼んで終了する
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="cbSuccess"></param>
        /// <param name="cbFailed"></param>
        /// <returns></returns>
        private void BuyProductID(string productId, System.Action cbSuccess, System.Action cbFailed)
        {
            //変数にコールバックを格納
            cbPurchaseSuccess = cbSuccess;
            // The callbacks are stored before any check. When the product is unavailable, the
            // failure callback runs synchronously here; success is reported only later, after the
            // API answers through ProcessPurchase.
            cbPurchaseFailed = cbFailed;

            // purchase processの継続
            if (IsInitialized())
            {
                //メタ情報からアイテムのidを指定して商品情報を取得します
                //アイテム一覧や詳細の取得にも使えます
                Product product = m_StoreController.products.WithID(productId);
                if (product != null && product.availableToPurchase)
                {
                    //購入開始
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    if (null != cbFailed)
                        cbFailed();
                }
            }
            else
            {
                if (null != cbFailed)
                    cbFailed();
            }
        }
        public void RestorePurchases()
        {
            // purchase processの継続
            if (!IsInitialized())
            {
                return;
            }

            // Restore runs only on iOS and macOS players; its result is ignored, and any restored
            // transactions come back through ProcessPurchase.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                m_StoreExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((result) =>
                {
                });
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Called by Unity IAP once the store is ready; from then on IsInitialized returns
            // true.
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
        }


        //論理的な初期化失敗ハンドリング
        public void OnInitializeFailed(InitializationFailureReason error)
        {
        }


        //非整合レシートを完了状態にしてマーキングする　異常が起こった際に使用
        public void CompleteReceipt(string transactionId)
        {
            // Needs an initialised store. For the product whose transaction id matches, the
            // purchase is reported to AdManager with its store id, currency and localised price,
            // and then confirmed so the store stops delivering it as pending.
            foreach (var product in m_StoreController.products.all)
            {
                if (string.Equals(transactionId, product.transactionID))
                {
                    AdManager.TrackPurchase(product.definition.storeSpecificId, product.metadata.isoCurrencyCode, (double)product.metadata.localizedPrice);
                    m_StoreController.ConfirmPendingPurchase((Product)product);
                }
            }
        }


        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // The lambdas check the stored callbacks when the API answers, not when they are
            // created, so they call whichever callbacks are stored at that moment.
            SingletonMonoBehaviour<ApiManager>.Instance.RequestPurchase(args.purchasedProduct, () =>
                                                    {
                                                        if (null != cbPurchaseSuccess)
                                                            cbPurchaseSuccess();
                                                    },
                                                    () =>
                                                    {
                                                        if (null != cbPurchaseFailed)
                                                            cbPurchaseFailed();
                                                    }
                                                    );

            // Pending keeps the transaction open until ConfirmPendingPurchase runs in
            // CompleteReceipt.
            return PurchaseProcessingResult.Pending;
        }


        //論理的な購入失敗ハンドリング
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // Every failure reason reaches the same failure callback.
            if (null != cbPurchaseFailed)
                cbPurchaseFailed();
        }
    }
}
