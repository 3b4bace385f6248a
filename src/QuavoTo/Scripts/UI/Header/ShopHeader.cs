/*
 * A single shared shop header that can move between containers. Awake stores the instance. Init
 * loads the ruby and ticket items into its content child. Show either loads a new header into the
 * container or moves the existing one there, pushing its previous parent onto ParentTree. Close
 * pops the latest parent and moves the header back, or hides it when nothing is stacked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo {
    public class ShopHeader : GNUIHeader {
        const string SHOP_HEADER_CONTENT = "ShopHeaderContent";

        [SerializeField]
        private Transform ShopHeaderContent;

        public static ShopHeader instance;
        public static ShopHeader Instance { get { return instance; } }
        /// <summary>
        /// Static stack of the parents the header was moved away from; the last entry is the most
        /// recent one.
        /// </summary>
        public static List<Transform> ParentTree = new List<Transform>();

        void Awake() {
            instance = this;
        }

        public override void Init()
        {
            base.Init();

            // Finds the content child by its name before the ruby and ticket items are loaded into
            // it.
            ShopHeaderContent = transform.Child(SHOP_HEADER_CONTENT, true);
            // ルビー
            GNUIManager.LoadUIBase<HeaderRubyItem>(ENGINE_V1_COMPONENT.SHOP_HEADER_RUBY_ITEM, ShopHeaderContent, null);
            // チケット
            GNUIManager.LoadUIBase<HeaderTicketItem>(ENGINE_V1_COMPONENT.SHOP_HEADER_TICKET_ITEM, ShopHeaderContent, null);
        }

        public static void Show(Transform container) {
            // With no active instance, a new header is loaded into the container and nothing is
            // pushed onto ParentTree.
            if (Instance == null || !Instance.gameObject.activeSelf) {
                GNUIManager.LoadUIBase<ShopHeader>(ENGINE_V1_COMPONENT.SHOP_HEADER, container);
                return;
            }

            ParentTree.Add(Instance.transform.parent);
            Instance.transform.parent = container;
        }
        public static void Close() {
            // With nothing stacked, Close hides the header instead of moving it.
            if(ParentTree.Count == 0) {
                if (instance != null) {
                    instance.HideImmediately();
                }
                return;
            }

            // Takes the most recently stored parent, so Show and Close calls pair up in nested
            // order.
            var parent = ParentTree[ParentTree.Count - 1];

            Instance.transform.parent = parent;
            ParentTree.Remove(parent);
        }
    }
}
