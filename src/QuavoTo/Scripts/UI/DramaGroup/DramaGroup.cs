/*
 * Shows a titled group of drama and episode banners. Init blanks the title. One frame later, if
 * Data holds a DramaGroupData under "DramaGroupData", the title is set to the translated group
 * name and one child is loaded under Content for each banner. Each child gets a dictionary with
 * either episode or drama master data, a UserClickBehavior record carrying a 1-based order, and
 * the thumbnail type. The prefab for each child depends on the thumbnail type unless Data supplies
 * "ItemName".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class DramaGroup : GNUIComponent
    {
        [SerializeField]
        private Text m_Title;

        [SerializeField]
        private Transform Content;

        public override void Init()
        {
            base.Init();

            // The title stays blank until ExecuteAfterOneFrame finds group data.
            SetTitle("");
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();

            if (Data != null && Data.ContainsKey("DramaGroupData"))
            {
                var dramaGroup = (DramaGroupData)Data["DramaGroupData"];
                var title = MasterDataManager.Instance.I18N(dramaGroup.Name);
                SetTitle(title);

                // Starts at 1 and goes up once per banner, so the third banner is sent with order
                // 3.
                int order = 1;
                foreach (var item in dramaGroup.BannerList)
                {
                    int episodeId = item["episode_id"];
                    int dramaId = item["drama_id"];
                    int thumbnail_type_id = item["thumbnail_type_id"];
                    var content = new Dictionary<string, object>();
                    // A positive episode_id makes this an episode banner; zero or negative falls
                    // back to the drama id, so each child gets exactly one of the two master-data
                    // keys.
                    if (episodeId > 0)
                    {
                        var episodeMaster = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);
                        content["EpisodeMasterData"] = episodeMaster;
                    }
                    else
                    {
                        var dramaMaster = MasterDataManager.Instance.GetDramaMasterData(dramaId);
                        content["DramaMasterData"] = dramaMaster;
                    }
                    // The group field takes the translated title, not the raw group name.
                    content["UserClickBehavior"] = new UserClickBehavior()
                    {
                        did = dramaId,
                        eid = episodeId,
                        thtype = thumbnail_type_id,
                        group = title,
                        order = order
                    };
                    content["thumbnail_type_id"] = thumbnail_type_id;

                    var prefabName = "Items/DramaGroupItem";
                    // Thumbnail type 4 keeps DramaGroupItem; any other type, for example 1,
                    // switches to the horizontal item.
                    if (thumbnail_type_id != 4)
                    {
                        prefabName = "Items/DramaHorizontalGroupItem";
                    }
                    // An "ItemName" entry overrides the thumbnail-based choice for every banner in
                    // the group.
                    if (Data.ContainsKey("ItemName"))
                    {
                        prefabName = (string)Data["ItemName"];
                    }

                    GNUIManager.LoadUIBase(prefabName, Content, content);
                    order++;
                }
            }
        }

        public void SetTitle(string title)
        {
            m_Title.text = title;
        }
    }
}
