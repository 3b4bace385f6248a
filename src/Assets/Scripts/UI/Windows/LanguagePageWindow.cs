/*
 * Lists the available languages as setting rows under m_Content, separated by line items. Choosing
 * a row shows a loading indicator and asks the API to select that language. On success the
 * indicator is hidden, the window hides and onHide is raised once hiding finishes. On failure only
 * the indicator is hidden and the list stays open. Init clears, ExecuteAfterOneFrame builds the
 * list, and Resume rebuilds it from scratch.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace QuavoTo
{
    public class LanguagePageWindow : GNUIWindow
    {
        [UnityEngine.SerializeField]
        UnityEngine.Transform m_Content;

        List<UnityEngine.GameObject> m_loadObjList = new List<UnityEngine.GameObject>();

        /// <summary>
        /// Raised only after a successful language selection, from inside the Hide completion
        /// callback.
        /// </summary>
        public UnityEvent onHide = new UnityEvent();

        public override void Resume()
        {
            base.Resume();
            ClearObjects();
            LoadItems();
        }

        public override void Init()
        {
            base.Init();
            ClearObjects();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            LoadItems();
        }

        void ClearObjects()
        {
            foreach (UnityEngine.GameObject g in m_loadObjList)
                Destroy(g);
            m_loadObjList.Clear();
        }

        void LoadItems()
        {
            //言語リストをロードする
            var lanList = MasterDataManager.Instance.LanguageList;
            System.Action<int> onLangSelected = (languageID) =>
            {
                
                // The indicator may be null, which is why both callbacks check it before hiding
                // it.
                GNUIBase loading = GlobalSceneManager.ShowLoading();

                RequestLanguageSelect(languageID, () =>
                {
                    if (loading != null)
                        loading.Hide();

                    Hide(() =>
                    {
                        onHide.Invoke();
                    });

                }, () =>
                {
                    if (loading != null) loading.Hide();
                });
                
            };
            for (int i = 0; i < lanList.Count; ++i)
            {
                // A line goes before every row but the first, so n languages give n-1 lines.
                if(i > 0) AddLine();
                // Declared inside the loop so each row's closure keeps its own language.
                var lmd = lanList[i];
                AddSettingItem(lmd.Title, () =>
                {
                    onLangSelected.Invoke(lmd.LanguageId);
                });
            }
        }

        void RequestLanguageSelect(int languageId,
            System.Action onSuccess = null,
            System.Action onFail = null)
        {
            SingletonMonoBehaviour<ApiManager>.Instance.RequestLanguageSelect(
                languageId, () =>
                {
                    // Both callbacks are optional; a null one is simply skipped.
                    if (onSuccess != null)
                        onSuccess.Invoke();
                }, () =>
                {
                    if (onFail != null)
                        onFail.Invoke();
                });
        }

        void AddLine()
        {
            UnityEngine.GameObject line = PrefabManager.LoadPrefab(
                "Items/LineItem", m_Content);
            m_loadObjList.Add(line);
        }

        void AddSettingItem(string title, System.Action cb = null)
        {
            var objDic = new Dictionary<string, object>()
            {
                {"title", title },
                {"OnClick", cb }
            };
            GNUIBase obj = GNUIManager.LoadUIBase(
                "Items/SettingItem", m_Content, objDic);
            m_loadObjList.Add(obj.gameObject);
        }
    }
}
