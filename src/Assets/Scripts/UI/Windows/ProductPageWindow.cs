/*
 * Shows the product page for one drama, whose id arrives in Data under "drama_id": a
 * ProductDetailItem on top, followed by one EpisodeItem per listed episode with line items between
 * them. If the drama's master data is not loaded yet, it is requested from the API first; the page
 * is built once that succeeds, or the window backs out if it fails. Init clears,
 * ExecuteAfterOneFrame builds and Resume rebuilds. The episode button opens the drama's first
 * episode, the settings modal rebuilds the page on close, and a rightward drag over 200 pixels
 * goes back.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace QuavoTo
{
    public class ProductPageWindow : GNUIWindow, 
        IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        [UnityEngine.SerializeField]
        UnityEngine.Transform m_Content;
        
        List<UnityEngine.GameObject> m_ObjList
            = new List<UnityEngine.GameObject>();
        
        float swipeDistance = 0;
        public override void Resume()
        {
            base.Resume();
            ClearObjects();
            LoadObjects();
        }

        public override void Init()
        {
            base.Init();
            ClearObjects();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            LoadObjects();
        }

        void LoadObjects()
        {
            if(Data != null && Data.ContainsKey("drama_id"))
            {
                int drama_id = (int)Data["drama_id"];
                RequestProductDetail(drama_id);
            }
        }

        void RequestProductDetail(int drama_id)
        {
            var dmd = MasterDataManager.Instance.GetDramaMasterData(drama_id);
            
            if (dmd == null)
            {
                SingletonMonoBehaviour<ApiManager>.Instance.RequestProductPage(
                    drama_id, () =>
                    {
                        // Looks the master data up again after the request succeeds, instead of
                        // reusing the null captured earlier.
                        dmd = MasterDataManager.Instance.GetDramaMasterData(drama_id);
                        LoadObj(dmd);
                    },
                    () =>
                    {
                        UIManager.OnBackWindow();
                    });
            }
            else
            {
                LoadObj(dmd);
            }
        }

        public void ClearObjects()
        {
            foreach (var g in m_ObjList)
                Destroy(g);
            m_ObjList.Clear();
        }

        public void OnEpisode()
        {
            // Needs Data to hold a boxed int under "drama_id" and the drama's episode list to have
            // at least one entry; the first entry is opened.
            UIManager.OpenEpisodePage(MasterDataManager.Instance.GetDramaMasterData((int)Data["drama_id"]).EpisodeList[0].EpisodeId);
        }

        public void OnSetting()
        {
            if (Data != null && Data.ContainsKey("drama_id"))
            {
                int drama_id = (int)Data["drama_id"];

                var dmd = MasterDataManager.Instance.GetDramaMasterData(drama_id);
                if (dmd != null)
                {
                    var objDic = new Dictionary<string, object>()
                    {
                        {"DramaMasterData",dmd}
                    };
                    UIManager.ShowModal(ModalName.MODAL_PRODUCT_SETTING,
                        objDic, (IDictionary<string, object> data) =>
                        {
                            Resume();
                        }, true);
                }
            }
        }
        void LoadObj(DramaMasterData dmd)
        {
            GNUIBase obj;

            var objDic = new Dictionary<string, object>()
            {
                {"DramaMasterData",dmd}
            };
            obj = GNUIManager.LoadUIBase(
                "Items/ProductDetailItem",m_Content,objDic);
            m_ObjList.Add(obj.gameObject);
            
            // With a single episode only the detail item is shown, with no episode rows.
            if (dmd.EpisodeList.Count == 1) return;

            int lineCount = 0;
            for (int i = 0; i < dmd.EpisodeList.Count; ++i)
            {
                EpisodeMasterData epd = dmd.EpisodeList[i];
                // Episodes of type 2 get no row and no separating line.
                if (epd.EpisodeTypeId == 2) continue;

                // lineCount counts rows already added, not the loop index, so a skipped episode at
                // the start leaves no leading line. Example: with four episodes where the second
                // is of type 2, the page shows rows for the first, third and fourth, with two
                // lines between them.
                if (lineCount > 0)
                {
                    UnityEngine.GameObject line
                        = PrefabManager.LoadPrefab("Items/LineItem",m_Content);
                    m_ObjList.Add(line);
                }
                objDic = new Dictionary<string, object>()
                { 
                    { "DramaMasterData", dmd },
                    { "EpisodeMasterData",epd }
                };
                obj = GNUIManager.LoadUIBase(
                    "Items/EpisodeItem",m_Content,objDic);
                m_ObjList.Add(obj.gameObject);
                ++lineCount;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            
        }
        public void OnBeginDrag(PointerEventData eventData)
        {
            swipeDistance = 0;
        }
        public void OnDrag(PointerEventData eventData)
        {
            swipeDistance += eventData.delta.x;
        }
        public void OnEndDrag(PointerEventData eventData)
        {
            // Same swipe-back rule as the episode page: the summed x delta must exceed 200 pixels.
            if (swipeDistance > 200)
            {
                UIManager.OnBackWindow();
            }
        }
    }
}
