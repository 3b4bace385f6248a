/*
 * Lists drama search results held in MasterDataManager.DramaSearchResponseData under m_Content.
 * Init destroys rows left from an earlier showing, ExecuteAfterOneFrame builds the rows, and
 * ClearAndLoadResult does both to refresh. Every object created is recorded in m_loadObjList,
 * which is the only way ClearObjects finds them.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace QuavoTo
{
    public class SearchScreen : GNUIWindow
    {
        [SerializeField]
        Transform m_Content;

        /// <summary>
        /// Holds each separator, result item and empty-result item created by LoadResult.
        /// </summary>
        List<GameObject> m_loadObjList = new List<GameObject>();

        public override void Init()
        {
            base.Init();
            ClearObjects();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            LoadResult();
        }

        public void OnBack()
        {
            UIManager.ChangeScreen("Prefabs/Screens/IndividualScreen");
        }

        void ClearObjects()
        {
            // Clear
            foreach(GameObject obj in m_loadObjList)
            {
                Destroy(obj);
            }
            // Emptied after destroying, so a later clear does not reach objects that were already
            // destroyed.
            m_loadObjList.Clear();
        }

        public void ClearAndLoadResult()
        {
            ClearObjects();
            LoadResult();
        }
        
        public void LoadResult()
        {
            // A missing response shows the same empty-result item as an empty list.
            if (MasterDataManager.Instance.DramaSearchResponseData == null)
            {
                GameObject EmptyResultItem = PrefabManager.LoadPrefab("Items/SearchEmptyResultItem", m_Content);
                m_loadObjList.Add(EmptyResultItem);
                return;
            }

            if (MasterDataManager.Instance.DramaSearchResponseData.DramaList.Count > 0)
            {
                for (int i = 0; i < MasterDataManager.Instance.DramaSearchResponseData.DramaList.Count; i++)
                {
                    SimpleDramaMasterData dmd = MasterDataManager.Instance.DramaSearchResponseData.DramaList[i];

                    // A separator goes before every item except the first: 3 dramas give item,
                    // line, item, line, item, which is 5 tracked objects.
                    if (i > 0)
                    {
                        GameObject lineObj = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
                        m_loadObjList.Add(lineObj);
                    }

                    Dictionary<string, object> param = new Dictionary<string, object>();
                    // Each item receives its drama under the key "SimpleDramaMasterData".
                    param["SimpleDramaMasterData"] = dmd;
                    // Instantiate 
                    GNUIBase item = GNUIManager.LoadUIBase("Items/SearchProductItem", m_Content, param, true);
                    m_loadObjList.Add(item.gameObject);

                }
            }
            else
            {
                GameObject EmptyResultItem = PrefabManager.LoadPrefab("Items/SearchEmptyResultItem", m_Content);
                m_loadObjList.Add(EmptyResultItem);
            }
        }
    }
}
