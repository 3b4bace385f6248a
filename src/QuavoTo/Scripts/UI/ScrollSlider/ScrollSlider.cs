/*
 * Horizontal banner carousel with paging dots. LoadBanners rebuilds one item and one dot per
 * banner under wrap, and UpdatePosition lays the items out around the current index, wrapping them
 * so they sit no more than half the count away. Dragging moves wrap by posX; on release the slider
 * pages left or right, or snaps back to center, depending on scrollMargin. It also pages by itself
 * after three idle seconds. ScrollAnim places the incoming item beside the current one and tweens
 * wrap, then OnCompletePos resets wrap to zero and lays the items out again. Small horizontal
 * drags are forwarded to the parent ScrollRect so it can scroll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Linq;

namespace QuavoTo
{
    public class ScrollSlider : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        [SerializeField]
        private GameObject wrap;
        [SerializeField]
        private Transform DotsContent;

        [SerializeField]
        private ScrollRect parentScroll;

        [SerializeField]
        private GameObject ScrollItem;
        /// <summary>
        /// Gap added to the item width; width plus space is the pitch between neighbouring items.
        /// </summary>
        [SerializeField]
        private float space = 0;

        /// <summary>
        /// Horizontal drag distance beyond which releasing the drag pages instead of snapping back.
        /// </summary>
        [SerializeField]
        private float scrollMargin = 50;
        /// <summary>
        /// RIGHT shows the previous item, LEFT shows the next one, and CENTER returns to the
        /// current one.
        /// </summary>
        private enum AnimType
        {
            RIGHT,
            CENTER,
            LEFT
        };
        [SerializeField]
        private AnimType AutoAnimType = AnimType.LEFT;
        /// <summary>
        /// Index of the item currently centered; it also picks the highlighted dot.
        /// </summary>
        private int index;
        private List<GameObject> m_itemList;
        private List<GameObject> m_dotList;
        /// <summary>
        /// Drag offset of wrap since the last layout; UpdatePosition resets it to zero.
        /// </summary>
        private float posX;
        private bool isAnim;
        private bool isDrag;

        /// <summary>
        /// While posX is under 10 units in either direction, drag events are also sent to
        /// parentScroll.
        /// </summary>
        private static float verticalScrollMargin = 10;
        private static float animTimer = 3.0f;
        private float timer = animTimer;

        void Awake()
        {
            m_itemList = new List<GameObject>();
            m_dotList = new List<GameObject>();

            timer = animTimer;
        }

        void Update()
        {
            timer -= Time.deltaTime;

            // Dragging or animating holds the timer at three seconds, so auto-paging waits three
            // idle seconds after both end.
            if (isDrag || isAnim) timer = animTimer;

            // A single item never auto-pages.
            if (timer < 0 && m_itemList.Count > 1)
            {
                ScrollAnim(AutoAnimType);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks are ignored while a drag is in progress.
            if (!isDrag)
            {
                var camera = UIManager.Instance.UICamera;
                if (camera == null)
                {
                    return;
                }
                foreach (var obj in m_itemList)
                {
                    var rect = obj.GetComponent<RectTransform>();

                    if (rect == null)
                        continue;

                    Vector2 local;
                    // Converts the pointer into each item's local space; only x is tested, so any
                    // item whose horizontal span covers the pointer gets the click.
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, camera, out local))
                    {
                        // rect.x is the item's left edge in local coordinates.
                        if (local.x < rect.rect.x) continue;
                        if (local.x > rect.rect.x + rect.rect.width) continue;

                        var item = obj.GetComponent<ScrollSliderItem>();
                        if (item != null)
                        {
                            item.OnClick();
                        }
                    }
                }
            }
        }
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Set before the animation check, so a drag that starts during an animation still
            // holds the auto timer.
            isDrag = true;

            if (isAnim) return;

            // A nearly horizontal-free drag is passed on so the parent can scroll vertically.
            if (Mathf.Abs(posX) < verticalScrollMargin && parentScroll)
            {
                parentScroll.OnBeginDrag(eventData);
            }

            Drag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isAnim) return;

            if (Mathf.Abs(posX) < verticalScrollMargin && parentScroll)
            {
                parentScroll.OnDrag(eventData);
            }

            Drag(eventData);
        }



        public void OnEndDrag(PointerEventData eventData)
        {
            isDrag = false;

            if (isAnim) return;

            // With fewer than two items there is nothing to page to, so the release does no
            // snapping.
            if (m_itemList.Count < 2) return;

            if (Mathf.Abs(posX) < verticalScrollMargin && parentScroll)
            {
                parentScroll.OnEndDrag(eventData);
            }

            Drag(eventData);

            // With scrollMargin 50, posX 80 pages RIGHT, posX -80 pages LEFT, and posX 30 snaps
            // back to CENTER.
            if (Mathf.Abs(posX) > scrollMargin)
            {
                if (posX > 0)
                {
                    ScrollAnim(AnimType.RIGHT);
                    return;
                }
                ScrollAnim(AnimType.LEFT);
            }
            else
            {
                ScrollAnim(AnimType.CENTER);
            }
        }

        private void ScrollAnim(AnimType type)
        {
            isAnim = true;

            // The tween starts from wrap's dragged offset, so the motion continues from where the
            // finger let go.
            var start = wrap.transform.localPosition.x;
            // RIGHT tweens wrap to plus one pitch; LEFT overrides this with minus one pitch.
            var to = ScrollItem.GetComponent<RectTransform>().rect.width + space;
            // Previous index with wrap-around; with four items and index 0 it is 3.
            var tmpIndex = (index + m_itemList.Count - 1) % m_itemList.Count;
            if (type == AnimType.RIGHT)
            {
                // The previous item is placed one pitch to the left of the current one, so it
                // slides into view.
                var _x = (m_itemList[index].transform.localPosition.x) - (ScrollItem.GetComponent<RectTransform>().rect.width + space);
                UpdateGameObjectPosition(m_itemList[tmpIndex].gameObject, _x);
                index--;
                index = index < 0 ? m_itemList.Count - 1 : index;
            }
            else if (type == AnimType.LEFT)
            {
                var _x = (m_itemList[index].transform.localPosition.x) + (ScrollItem.GetComponent<RectTransform>().rect.width + space);
                // The next item, wrapping to 0 after the last, is placed one pitch to the right of
                // the current one.
                UpdateGameObjectPosition(m_itemList[(index + 1) % m_itemList.Count].gameObject, _x);
                to = (ScrollItem.GetComponent<RectTransform>().rect.width + space) * -1;
                index++;
                index = index >= m_itemList.Count ? 0 : index;
            }
            else
            {
                start = wrap.transform.localPosition.x;
                // CENTER keeps the index and tweens wrap back to zero.
                to = 0;
            }
            // iTween calls OnUpdatePos each step and OnCompletePos at the end, by name, over 0.3
            // seconds.
            iTween.ValueTo(this.gameObject, iTween.Hash("from", start, "to", to, "time", 0.3f, "easeType", iTween.EaseType.easeInOutSine,
            "onupdate", "OnUpdatePos", "oncomplete", "OnCompletePos"));
        }

        private void OnUpdatePos(float pos)
        {
            UpdateGameObjectPosition(wrap, pos);
        }
        /// <summary>
        /// Resetting wrap to zero and laying the items out around the new index puts everything
        /// back where the tween left it, so the switch cannot be seen.
        /// </summary>
        private void OnCompletePos()
        {
            isAnim = false;

            UpdatePosition();
        }
        private void Drag(PointerEventData eventData)
        {
            // Deltas add up across the drag, so posX is the total horizontal movement.
            posX += eventData.delta.x;
            UpdateGameObjectPosition(wrap, posX);
        }

        void Start()
        {
        }

        void OnEnable()
        {
            // Layout waits until the end of the frame, when RectTransform sizes are available.
            StartCoroutine("InitPosition");
        }

        public void LoadBanners(DramaGroupData dramaGroup)
        {
            m_itemList.Clear();
            m_dotList.Clear();
            UIUtil.DestroyAllChildren(wrap);
            UIUtil.DestroyAllChildren(DotsContent.gameObject);
            int order = 1;
            foreach (var item in dramaGroup.BannerList)
            {
                int episodeId = item["episode_id"];
                int dramaId = item["drama_id"];
                var data = new Dictionary<string, object>();
                if (episodeId > 0)
                {
                    var episodeMaster = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);
                    data["EpisodeMasterData"] = episodeMaster;
                }
                else
                {
                    var dramaMaster = MasterDataManager.Instance.GetDramaMasterData(dramaId);
                    data["DramaMasterData"] = dramaMaster;
                }
                // Slider banners always report thumbnail type 5, with the group's raw name.
                data["UserClickBehavior"] = new UserClickBehavior()
                {
                    did = dramaId,
                    eid = episodeId,
                    thtype = 5,
                    group = dramaGroup.Name,
                    order = order
                };

                // Every item comes from the ScrollItem template, and its width sets the pitch, so
                // all items are laid out with the same width.
                GameObject go = GNUIManager.LoadUIBase(ScrollItem, wrap.transform, data).gameObject;
                m_itemList.Add(go);
                // One dot is added per item, so dot and item indices match.
                m_dotList.Add(PrefabManager.LoadPrefab("Items/DotItem", DotsContent));
                order++;
            }

            UpdatePosition();
        }

        IEnumerator InitPosition()
        {
            yield return new WaitForEndOfFrame();

            UpdatePosition();
        }

        private void UpdatePosition()
        {
            UpdateGameObjectPosition(wrap, 0);

            // Items are placed from about minus halfIndex to plus halfIndex pitches around the
            // current item.
            int halfIndex = m_itemList.Count / 2;
            for (int i = 0; i < m_itemList.Count; ++i)
            {
                int _index = i - index;

                // Example with five items and index 0: i=3 gives -2 and i=4 gives -1. With four
                // items the offset 2 is kept, so one extra item sits on the right.
                _index = _index > halfIndex ? _index - m_itemList.Count : _index;
                _index = _index < -1 * halfIndex ? _index + m_itemList.Count : _index;

                float _x = (ScrollItem.GetComponent<RectTransform>().rect.width + space) * _index;

                UpdateGameObjectPosition(m_itemList[i].gameObject, _x);
                // The dot for the current item is white, and all others are gray.
                if (index == i)
                {
                    m_dotList[i].GetComponent<Image>().color = Color.white;
                }
                else
                {
                    m_dotList[i].GetComponent<Image>().color = Color.gray;
                }
            }
            posX = 0;
        }

        private void UpdateGameObjectPosition(GameObject go, float x)
        {
            // Only x changes; y and z are kept.
            go.transform.localPosition = new Vector3(x, go.transform.localPosition.y, go.transform.localPosition.z);
        }
    }
}
