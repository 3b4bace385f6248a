/*
 * Init shows the title and OnClick opens the drama page, both taken from the SimpleDramaMasterData
 * entry of Data; an entry of another type makes the cast throw.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// A drama found by the search (Items/SearchProductItem)
    /// </summary>
    public class SearchProductItem : GNUIComponent
    {
        [SerializeField]
        private Text m_Title;

        public override void Init()
        {
            base.Init();
            m_Title.text = ((SimpleDramaMasterData)Data["SimpleDramaMasterData"]).title;
        }

        public void OnClick()
        {
            UIManager.OpenDramaPage(((SimpleDramaMasterData)Data["SimpleDramaMasterData"]).DramaId);
        }
    }
}
