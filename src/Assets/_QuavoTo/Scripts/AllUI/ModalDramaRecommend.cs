/*
 * Builds a recommendation dialog from rows cloned from hidden template objects. Each Row picks a
 * template by its RowType and holds Items that become either text entries or image buttons. Remap
 * finds the templates by name, hides them and moves them beside the RowsContent container.
 * Load(List<Row>) then clones templates into that container, and LoadItems clones each row's Item
 * template once per item. Image buttons get their sprite from an asynchronous texture download and
 * open the item's url when tapped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace QuavoTo
{
    public class ModalDramaRecommend : GNUIModal
    {
        /// <summary>
        /// One entry: TEXT rows use only text, while the other row types use texturePath for the
        /// button image and url for the click.
        /// </summary>
        [Serializable]
        public struct Item
        {
            public string text;
            public string texturePath;
            public string url;
        }

        // 行パーツの種類
        // Icons はアイコンが横並びになるもの
        public enum RowType
        {
            TEXT,
            SINGLE,
            MULTI,
            ICONS
        }

        public class Row
        {
            public RowType rowType;
            public List<Item> items = new List<Item>();
        }

        public List<Item> itemList = new List<Item>();



        const string ROW_CONT = "RowsCont";
        const string ROW_SINGLE = "RowSingle";
        const string ROW_TEXT = "RowText";
        const string ROW_MULTI = "RowMulti";
        const string ROW_ICONS = "RowIcons";
        const string ITEM = "Item";
        const string BTN_BLOCK = "block";

        Button BtnBlock;


        public Transform RowsContent;

        public Transform RowSingle;
        public Transform RowText;
        public Transform RowMulti;
        public Transform RowIcons;



        /// <summary>
        /// Opens the dialog through the in-game or out-of-game UI manager and returns the component
        /// so the caller can load rows into it.
        /// </summary>
        public static ModalDramaRecommend Show()
        {
            if (GameManager.Instance.IsInGame)
            {
                return GameUIManager.ShowModal<ModalDramaRecommend>(ModalName.MODAL_DRAMA_RECOMMEND).GetComponent<ModalDramaRecommend>();
            }

            return UIManager.ShowModal<ModalDramaRecommend>(ModalName.MODAL_DRAMA_RECOMMEND).GetComponent<ModalDramaRecommend>();

        }


        public override void Init()
        {
            base.Init();
            Remap();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
        }

        /// <summary>
        /// Finds the named child, stores it in the given field and sets its active state; templates
        /// default to inactive so only their clones are shown.
        /// </summary>
        Transform Assign(ref Transform to, string name, bool active = false)
        {
            to = this.transform.Child(name, true);
            to.gameObject.SetActive(active);
            return to;
        }

        public override void Remap()
        {
            // RowsContent's parent is set to itself, and each template then becomes a sibling of
            // RowsContent, which keeps the templates out of the container that Clear empties.
            Assign(ref RowsContent, ROW_CONT, true).parent = RowsContent.parent;
            Assign(ref RowSingle, ROW_SINGLE).parent = RowsContent.parent;
            Assign(ref RowText, ROW_TEXT).parent = RowsContent.parent;
            Assign(ref RowMulti, ROW_MULTI).parent = RowsContent.parent;
            Assign(ref RowIcons, ROW_ICONS).parent = RowsContent.parent;

            BtnBlock = transform.Child<Button>(BTN_BLOCK, true);
            if (BtnBlock)
            {
                BtnBlock.onClick.AddListener(Hide);
            }
        }

        public void LoadItems(Row rowData, Transform row)
        {
            // Each row template holds one Item child that serves as the template for that row's
            // entries.
            var item = row.Child(ITEM, true);
            
            rowData.items.ForEach(itemData=>
            {
                var newItem = Instantiate(item, item.parent);
                if (rowData.rowType == RowType.TEXT)
                {
                    newItem.GetComponentInChildren<Text>(true).text = itemData.text;
                }
                else
                {
                    newItem.GetComponent<Button>().onClick.AddListener(() => { OnItemClick(itemData); });

                    // The sprite arrives only after the download completes, so it is applied later
                    // through this callback; overrideSprite changes the displayed image without
                    // replacing the button's base sprite.
                    Action< Sprite > apply = (spr)=>{
                        newItem.GetComponentInChildren<Button>().image.overrideSprite = spr;
                    };

                    LoadTexture(apply, itemData.texturePath);
                }
                newItem.gameObject.SetActive(true);
            });

            // After cloning, the template entry is removed so it does not appear as an extra blank
            // entry; a row with no items is left empty.
            DestroyImmediate(item.gameObject);
        }


        public void Load(List<Row> rows)
        {

            rows.ForEach(rowData=>
            {
                Transform row = null;

                // A rowType outside the four cases leaves row null, and that row is skipped.
                switch (rowData.rowType)
                {
                    case RowType.TEXT:
                        row = Instantiate(RowText, RowsContent);

                        break;

                    case RowType.SINGLE:
                        row = Instantiate(RowSingle, RowsContent);

                        break;

                    case RowType.MULTI:
                        row = Instantiate(RowMulti, RowsContent);

                        break;

                    case RowType.ICONS:

                        row = Instantiate(RowIcons, RowsContent);

                        break;
                }

                if (row != null)
                {
                    LoadItems(rowData, row);
                    // Clones of an inactive template start inactive, so the row is activated only
                    // after its items are filled.
                    row.gameObject.SetActive(true);
                }

            });
            
        }

        public void Clear()
        {
            RowsContent.DestroyChildren();
        }


        public void LoadTexture(Action<Sprite> onLoad, string path)
        {
            Dictionary<string, object> reqData = new Dictionary<string, object>();
            // Asks DownloadManager for up to 5 retries; no failure callback is given, so onLoad
            // runs only when a texture arrives.
            reqData.Add("retry", 5);

            DownloadManager.Instance.DownloadTexture(path, reqData,
                (tex) =>
                {
                    // The sprite covers the whole texture, with its pivot at the bottom-left
                    // corner (Vector2.zero).
                    onLoad.Invoke(Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.zero));
                }
            ,null);
        }

        public void Load(List<RecommendDramaData> dramas)
        {
            // Existing rows are cleared first so repeated calls do not stack content.
            Clear();

            List<Row> rows = new List<Row>();

            foreach(var drama in dramas)
            {

            }

            Load(rows);
        }

        void OnItemClick(Item item)
        {
            // Hands the url to Application.OpenURL, which opens it outside the app.
            Application.OpenURL(item.url);
        }

    }
}
