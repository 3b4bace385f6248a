/*
 * Shows the detail page for one episode, whose id arrives in the window's Data under "episode_id".
 * Init clears earlier items, ExecuteAfterOneFrame builds the page, and Resume tears it down and
 * rebuilds it. The build looks up the episode's master data and spawns one EpisodeDetailItem under
 * m_Content, or backs out of the window when the episode is unknown. A settings modal can be
 * opened for the episode and rebuilds the page when it closes. A rightward drag of more than 200
 * pixels also goes back.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace QuavoTo
{ 

    public class EpisodePageWindow : GNUIWindow,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler 
    {
        [UnityEngine.SerializeField]
        UnityEngine.Transform m_Content;

        /// <summary>
        /// Every spawned item is recorded here so ClearObjects can destroy it before the next
        /// rebuild; without this, each Resume would stack another copy of the item.
        /// </summary>
        List<UnityEngine.GameObject> m_loadObjList = new List<UnityEngine.GameObject>();


        /// <summary>
        /// Net horizontal drag in pixels since the current drag began; leftward movement subtracts.
        /// </summary>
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
            if (Data != null && Data.ContainsKey("episode_id"))
            {
                // The cast unboxes, so the stored value must be a boxed int.
                int episode_id = (int)Data["episode_id"];
                RequestEpisodeDetail(episode_id);
            }
        }

        
        void ClearObjects()
        {
            foreach (UnityEngine.GameObject g in m_loadObjList)
                Destroy(g);
            m_loadObjList.Clear();
        }
        

        void RequestEpisodeDetail(int episode_id)
        {
            var emd = MasterDataManager.Instance.GetEpisodeMasterData(episode_id);
            if (emd != null)
            {
                LoadObj(emd.EpisodeId);
            }
            else
            {
                UIManager.OnBackWindow();
            }
        }

        void LoadObj(int episodeId)
        {
            // Reached only after RequestEpisodeDetail found this episode, so emd is not null here.
            EpisodeMasterData emd
                = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);
            
            DramaMasterData dmd
                = MasterDataManager.Instance.GetDramaMasterData(emd.DramaId);
            
            var objDic = new Dictionary<string, object>()
            {
                {"EpisodeMasterData", emd},
                {"DramaMasterData", dmd}
            };

            GNUIBase obj = GNUIManager.LoadUIBase(
                "Items/EpisodeDetailItem", m_Content, objDic);
            m_loadObjList.Add(obj.gameObject);
        }

        public void OnSetting()
        {
            if (Data != null && Data.ContainsKey("episode_id"))
            {
                int episode_id = (int)Data["episode_id"];
                var emd = MasterDataManager.Instance.GetEpisodeMasterData(episode_id);
                var dmd = emd != null ? MasterDataManager.Instance.GetDramaMasterData(
                    emd.DramaId) : null;
                if (emd != null)
                {
                    var objDic = new Dictionary<string, object>()
                    {
                        {"EpisodeMasterData",emd},
                        {"DramaMasterData",dmd},
                    };
                    UIManager.ShowModal(ModalName.MODAL_EPISODE_SETTING,
                        objDic, (IDictionary<string, object> data) =>
                        {
                            // Rebuilds the page once the modal closes, whatever data the modal
                            // returns.
                            Resume();
                        }, true);
                }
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
            // Example: drags of +120 and +100 sum to 220 and go back, while +250 then -100 sum to
            // 150 and do nothing.
            if (swipeDistance > 200)
            {
                UIManager.OnBackWindow();
            }
        }
    }
}
