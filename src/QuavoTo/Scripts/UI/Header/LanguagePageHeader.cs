/*
 * Language header whose back button returns to the settings screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class LanguagePageHeader : GNUIHeader
    {
        [SerializeField]
        private Transform AssetItem;
        [SerializeField]
        List<GameObject> ItemList;

        public void OnBack()
        {
            UIManager.ChangeScreen("Prefabs/Screens/SettingScreen");
        }

        public override void Init()
        {
            base.Init();

            // Loads the ItemList prefabs only into an empty AssetItem, so a repeated Init does not
            // duplicate entries.
            if (AssetItem.childCount == 0)
            {
                foreach (GameObject obj in ItemList)
                {
                    // 各設定項目のリストを表示
                    GNUIManager.LoadUIBase(obj, AssetItem);
                }
            }
        }
    }
}
