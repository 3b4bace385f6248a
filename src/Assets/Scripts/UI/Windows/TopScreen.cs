/*
 * Builds the top screen from the master data's top drama list. Banner groups go to the slider,
 * groups of display types 2, 3 and 4 each spawn a DramaGroup item under Content, and any other
 * type is skipped. Init builds the screen and then announces the login bonus if one is pending;
 * Resume rebuilds it without the announcement. The back button switches to the individual screen.
 */
using System.Collections.Generic;

namespace QuavoTo
{
    public class TopScreen : GNUIWindow
    {
        /// <summary>
        /// Only the spawned DramaGroup items are tracked here, so ClearObjects destroys those but
        /// leaves whatever the slider created for banners.
        /// </summary>
        private List<UnityEngine.GameObject> m_DramaGroupList = new List<UnityEngine.GameObject>();
        [UnityEngine.SerializeField]
        UnityEngine.Transform Content;
        [UnityEngine.SerializeField]
        ScrollSlider slider;
        public override void Init()
        {
            base.Init();
            ClearObjects();
            LoadAllObject();

            if (UserDataManager.Instance.HasLoginBonus())
                UserDataManager.Instance.AnnounceLoginBonus();
        }

        public void OnBack()
        {
            UIManager.ChangeScreen("Prefabs/Screens/IndividualScreen");
        }

        void ClearObjects()
        {
            foreach (UnityEngine.GameObject g in m_DramaGroupList)
                Destroy(g);
            m_DramaGroupList.Clear();
        }

        void LoadAllObject()
        {
            foreach (DramaGroupData data in MasterDataManager.Instance.TopDramaList)
            {
                //Banner
                if (data.DisplayType == 1)
                {
                    slider.LoadBanners(data);
                }
                else if (data.DisplayType == 4)
                {
                    LoadDramaGroup(data);
                }
                else if (data.DisplayType == 2)
                {
                    LoadDramaGroup(data);
                }
                else if (data.DisplayType == 3)
                {
                    LoadDramaGroup(data);
                }
            }
        }

        public override void Resume()
        {
            base.Resume();
            ClearObjects();
            LoadAllObject();
        }


        void LoadDramaGroup(
            DramaGroupData dramaGroup)
        {
            var objDic = new Dictionary<string, object>();
            // The spawned item receives its group through this dictionary under the
            // "DramaGroupData" key.
            objDic["DramaGroupData"] = dramaGroup;

            GNUIBase obj = GNUIManager.LoadUIBase(
                "Items/DramaGroup",
                Content, objDic);

            m_DramaGroupList.Add(obj.gameObject);
        }
    }
}
