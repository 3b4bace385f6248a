/*
 * Shows one exchange offer: Init finds and blanks the child texts and wires the buttons,
 * ExecuteAfterOneFrame fills title, description and cost from the ExchangeProductMasterData entry
 * in Data, and a click checks the player's balance before asking ApiManager to make the exchange.
 * Update polls UserDataManager each frame and rewrites the points text only when Point changes.
 * The main button runs OnClick, and the second button calls ModalShop's TapJoy when a ModalShop
 * instance exists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ExchangeProductItem : GNUIComponent
    {
        private const string TITLE_TEXT = "TitleText";
        private const string DESC_TEXT = "DescText";
        private const string POINTS_TEXT = "PointsText";
        private const string ASSET_NUM_TEXT = "PriceText";
        private const string BTN_TAPJOY = "BtnTapjoy";

        [SerializeField]
        private Button m_Button;
        [SerializeField]
        private Text m_Title;
        [SerializeField]
        private Text m_Description;
        [SerializeField]
        private Text m_PointTxt;
        /// <summary>
        /// Last Point value written to the points text. Update compares against it so the text is
        /// set only on a change, and its starting value of 0 matches the SetPointNum(0) in Init.
        /// </summary>
        private int m_point;
        [SerializeField]
        private Text m_ExchangeAssetNum;
        [SerializeField]
        private Button m_TapJoyButton;
        
        public void OnClick()
        {
            // Without Data, or without the offer entry, the click does nothing.
            if (this.Data != null && this.Data.ContainsKey("ExchangeProductMasterData"))
            {
                var epmd = (ExchangeProductMasterData)this.Data["ExchangeProductMasterData"];
                this.RequestExchange(epmd);
            }

        }

        private void RequestExchange(ExchangeProductMasterData epmd)
        {
            var status = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus;
            // Picks the balance that matches the cost currency: Ruby for RUBY, TicketNum for
            // TICKET, and Point for any other group. Example: a cost of 500 in TICKET with
            // TicketNum 300 fails the check below and shows the not-enough message.
            var balance = epmd.ExchangeAssetGroupId == ASSET.RUBY ? status.Ruby : epmd.ExchangeAssetGroupId == ASSET.TICKET ? status.TicketNum : status.Point;
            if (epmd.ExchangeAssetNum > balance)
            {
                GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("MS_NOT_ENOUGH_POINT"));
            }
            else
            {

                
                // Both callbacks hide this loading overlay first, and skip that call when
                // ShowLoading returned null.
                var loading = GlobalSceneManager.ShowLoading();
                SingletonMonoBehaviour<ApiManager>.Instance.RequestExchangeAsset(epmd
                    , cbSuccess: () =>
                    {
                        if (loading != null) loading.Hide();
                        // The optional onActivity action from Data runs before the completion
                        // message is shown.
                        if (Data.ContainsKey("onActivity"))
                        {
                            ((Action)this.Data["onActivity"])();
                        }
                        GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("EXCHANGE_COMPLETE"));
                    }
                    , cbFailed: () =>
                    {
                        if (loading != null) loading.Hide();
                        GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("EXCHANGE_FAILED"));
                    }
                    );
            }
        }

        void Update()
        {
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus == null)
            {
                return;
            }

            if (m_point != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point)
            {
                this.m_point = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point;
                SetPointNum(this.m_point);
            }
        }
        public void SetPointNum(int point)
        {
            if (this.m_PointTxt == null)
            {
                return;
            }
            this.m_PointTxt.SetText(point.NumFormat());
        }
        

        /// <summary>
        /// Remap runs before base.Init so the field references are set first. The texts are blanked
        /// and the points text shows 0 until Update or Data supplies real values.
        /// </summary>
        public override void Init()
        {
            this.Remap();

            base.Init();
            this.m_Title?.SetText("");
            this.m_Description?.SetText("");
            this.m_ExchangeAssetNum?.SetText("");
            this.m_Button?.onClick.AddListener(() => { this.OnClick(); });

            SetPointNum(0);
            this.m_TapJoyButton?.onClick.AddListener(() =>
            {
                ModalShop.instance?.TapJoy();
            });
        }

        /// <summary>
        /// Lookups by child name fill only fields left empty in the inspector, except m_Button,
        /// which is always replaced with this object's own Button component.
        /// </summary>
        public override void Remap()
        {
            this.m_Button = this.GetComponent<Button>();
            this.m_Title = this.m_Title ?? this.transform.Child<Text>(TITLE_TEXT);
            this.m_Description = this.m_Description ?? this.transform.Child<Text>(DESC_TEXT);
            this.m_PointTxt = this.m_PointTxt ?? this.transform.Child<Text>(POINTS_TEXT);
            this.m_ExchangeAssetNum =
                this.m_ExchangeAssetNum ?? this.transform.Child<Text>(ASSET_NUM_TEXT);
            this.m_TapJoyButton = this.m_TapJoyButton ?? this.transform.Child<Button>(BTN_TAPJOY);
        }

        /// <summary>
        /// The texts are filled here from Data, not in Init.
        /// </summary>
        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            if (this.Data != null && this.Data.ContainsKey("ExchangeProductMasterData"))
            {
                var epmd = (ExchangeProductMasterData)this.Data["ExchangeProductMasterData"];
                this.SetExchangeProductMasterData(epmd);
            }
        }

        public void SetExchangeProductMasterData(ExchangeProductMasterData epmd)
        {
            this.m_Title?.SetText("x " + epmd.AssetNum);
            this.m_Description?.SetText(epmd.Description);
            // The cost label gets a unit suffix that depends on the currency. For any other group
            // the label keeps its previous text, which is blank after Init.
            if (epmd.ExchangeAssetGroupId == ASSET.POINT)
            {
                m_ExchangeAssetNum?.SetText(epmd.ExchangeAssetNum.NumFormat() + " pt");
            }
            else if (epmd.ExchangeAssetGroupId == ASSET.TICKET)
            {
                m_ExchangeAssetNum?.SetText(epmd.ExchangeAssetNum.NumFormat() + " ticket");
            }
            else if (epmd.ExchangeAssetGroupId == ASSET.RUBY)
            {
                m_ExchangeAssetNum?.SetText(epmd.ExchangeAssetNum.NumFormat() + " ruby");
            }
        }
    }
}
