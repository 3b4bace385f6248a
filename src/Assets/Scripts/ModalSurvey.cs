/*
 * Shows a rating survey. Load reads a title, a description and a comma-separated list of item
 * names from Data, then builds one row per unique name by copying a hidden template row. Hovering
 * over a toggle in a row records that toggle's sibling index as the item's score and turns on that
 * toggle and every earlier one. Submit sends the scores with drama, episode and chapter ids to the
 * API behind a loading overlay. Submit and Cancel both hide the modal before reporting the outcome
 * to the "onrated" callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using QuavoTo;
using System.Collections.ObjectModel;

namespace QuavoTo
{
    public class ModalSurvey : GNUIModal
    {

        // ui strings for item list
        private const string TEXT_TITLE = "TextTitle";
        private const string TEXT_DESC = "TextDesc";
        private const string ITEMS_CONT = "ItemsCont";
        private const string ITEM = "Item";
        private const string ITEM_LABEL = "ItemLabel";
        private const string BTN_OK = "BtnOk";
        private const string BTN_CANCEL = "BtnCancel";
        private const string BTN_LINK_REVIEW = "LinkReview";

        Text m_title;
        Text m_desc;
        Transform m_content;
        Transform m_baseItem;

        private Action<bool> OnRated = null;

        /// <summary>
        /// Maps each item name to its score, which is the sibling index of the last hovered toggle.
        /// A score starts at 0 when its row is added. The dictionary also serves as AddItem's
        /// duplicate check and is sent as-is in Submit.
        /// </summary>
        private Dictionary<string, int> itemList = new Dictionary<string, int>();
        private SurveyRequest survey;
        GNUIBase loading = null;

        public override void Init()
        {
            base.Init();
            Remap();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            Load();
        }

        /// <summary>
        /// ui objects
        /// </summary>
        public override void Remap()
        {
            m_title = transform.Child<Text>(TEXT_TITLE);
            m_desc = transform.Child<Text>(TEXT_DESC);
            m_content = transform.Child(ITEMS_CONT);
            m_baseItem = m_content.Child(ITEM);
            // The template is deactivated and moved out of the items container. This keeps Clear's
            // DestroyChildren from destroying it, and copies start inactive until AddItem
            // activates them.
            m_baseItem.gameObject.SetActive(false);
            m_baseItem.parent = m_content.parent;
            transform.Child<Button>(BTN_OK).onClick.AddListener(Submit);
            transform.Child<Button>(BTN_CANCEL).onClick.AddListener(Cancel);
            transform.Child<Button>(BTN_LINK_REVIEW).onClick.AddListener(AddReview);
        }

        public void AddReview()
        {
            DeviceUtil.OpenStoreUrl();
        }

        public void Clear()
        {
            this.itemList.Clear();
            m_content.DestroyChildren();
        }

        private void OnChange(Toggle toggle)
        {
            // Example: hovering over the third toggle stores 2 and leaves toggles 0 to 2 on and
            // any later ones off.
            int value = toggle.transform.GetSiblingIndex();
            this.itemList[toggle.transform.name] = toggle.transform.GetSiblingIndex();
            toggle.transform.parent.GetComponentsInChildren<Toggle>().ForEachWithIndex(((t, i) =>
            {
                t.isOn = i <= value;

            }));
        }


        public void AddItem(string label, string name)
        {
            // A repeated name is ignored, so the first label given for that name is kept.
            if (this.itemList.ContainsKey(name))
            {
                return;
            }
            Transform item = Instantiate(m_baseItem, default(Vector3), default(Quaternion), m_content);
            item.Child<Text>(ITEM_LABEL).text = label;
            item.GetComponentsInChildren<Toggle>(true).ForEach((Toggle t) =>
            {
                // Every toggle in the row is renamed to the item name, which OnChange uses as the
                // itemList key.
                t.name = name;
                var enterEntry = new EventTrigger.Entry();
                enterEntry.eventID = EventTriggerType.PointerEnter;
                // Scores change on pointer enter, not on click.
                enterEntry.callback.AddListener((x) => OnChange(t));
                t.gameObject.AddComponent<EventTrigger>().triggers.Add(enterEntry);
            });

            this.itemList.Add(name, 0);
            item.gameObject.SetActive(true);
        }

        /// <summary>
        /// Leaves dst unchanged when the key is absent. A present value is cast directly to T, so a
        /// value of another type throws.
        /// </summary>
        private void FillValue<T>(ref T dst, string key, ReadOnlyDictionary<string, object> dic)
        {

            if (!dic.ContainsKey(key)) return;
            dst = (T)dic[key];
        }

        void OnSubmitFinish(bool success)
        {
            if (loading != null) loading.Hide();
            // OnRated runs only after the hide finishes, receiving true or false depending on
            // whether the API call succeeded.
            Hide(() =>
            {
                if (OnRated != null) OnRated(success);
            });
        }

        public void Submit()
        {
            SurveyRequest body = new SurveyRequest();
            body.data = this.itemList;
            FillValue<int>(ref body.drama_id, "drama_id", Data);
            FillValue<int>(ref body.episode_id, "episode_id", Data);
            FillValue<int>(ref body.chapter_id, "chapter_id", Data);
            FillValue<string>(ref body.desc, "desc", Data);

            // Kept in a field so that OnSubmitFinish can hide the overlay when either callback
            // fires.
            loading = GlobalSceneManager.ShowLoading();
            ApiManager.Instance.RequestSurvey(body, () =>
            {
                OnSubmitFinish(true);
            }, () =>
            {
                OnSubmitFinish(false);
            });

        }

        public void Cancel()
        {
            Hide(() =>
            {
                if (OnRated != null) OnRated(false);
            });
        }

        public void Load()
        {
            Clear();
            // Unlike the optional keys read through FillValue, title and desc are indexed directly
            // and must be present in Data.
            m_title.text = (string)Data["title"];
            m_desc.text = (string)Data["desc"];
            string optionsCSV = "";
            FillValue<string>(ref optionsCSV, "param", Data);

            if (!string.IsNullOrEmpty(optionsCSV))
            {
                // Each comma-separated segment becomes one row, used both as the itemList key and,
                // through FirstCharToUpper, as the label.
                optionsCSV.Split(',').ForEach(item =>
                {
                    AddItem(item.FirstCharToUpper(), item);
                });
            }
            FillValue<Action<bool>>(ref OnRated, "onrated", Data);



        }

        public static void Show (
            Dictionary<string, object> data)
        {
            // Routes the modal through GameUIManager during gameplay and through UIManager
            // otherwise.
            if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
            {
                GameUIManager.ShowModal<ModalSurvey>(ModalName.MODAL_SURVEY, data);
            }
            else
            {
                UIManager.ShowModal<ModalSurvey>(ModalName.MODAL_SURVEY, data);
            }
        }

        /// <summary>
        /// Fills the three ids from GameManager's loaded save data, so this overload expects
        /// LoadedSaveData to be present.
        /// </summary>
        public static void Show(string title, string desc, string param, Action<bool> OnRated = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("param", param);
            data.Add("drama_id", GameManager.Instance.LoadedSaveData.DramaId);
            data.Add("episode_id", GameManager.Instance.LoadedSaveData.EpisodeId);
            data.Add("chapter_id", GameManager.Instance.LoadedSaveData.ChapterId);
            data.Add("title", title);
            data.Add("desc", desc);
            data.Add("onrated", OnRated);
            ModalSurvey.Show(data);
        }
    }
}
