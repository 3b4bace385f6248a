// Stand-in for the Mosframe DynamicScrollView plug-in: a vertical list that builds one copy of its item prototype per
// item and lets each copy fill itself (no recycling, nothing is drawn); ScrollbarHandleSize holds its limits.
using UnityEngine;

namespace Mosframe
{
    public interface IDynamicScrollViewItem
    {
        void onUpdateItem(int index);
    }

    public class DynamicVScrollView : MonoBehaviour
    {
        public int totalItemCount = 0;
        public RectTransform itemPrototype = null;

        private readonly System.Collections.Generic.List<RectTransform> m_items = new System.Collections.Generic.List<RectTransform>();

        // Rebuilds the items: index order, each told its index.
        public void refresh()
        {
            foreach (RectTransform item in m_items)
            {
                if (item)
                {
                    Destroy(item.gameObject);
                }
            }
            m_items.Clear();
            if (!itemPrototype)
            {
                return;
            }
            itemPrototype.gameObject.SetActive(false);
            for (int i = 0; i < totalItemCount; i++)
            {
                RectTransform item = Instantiate(itemPrototype, itemPrototype.parent);
                item.name = itemPrototype.name + " " + i;
                item.gameObject.SetActive(true);
                m_items.Add(item);
                foreach (IDynamicScrollViewItem part in item.GetComponents<IDynamicScrollViewItem>())
                {
                    part.onUpdateItem(i);
                }
            }
        }
    }

    public class ScrollbarHandleSize : MonoBehaviour
    {
        public float maxSize = 1.0f;
        public float minSize = 0.1f;
    }
}
