/*
 * Builds a debug menu whose rows clear the cache, open the news web view, reset server-side flags
 * or assets, and grant Ruby or Ticket amounts typed by the user. Show opens it through the in-game
 * or out-of-game UI manager, and the rows are added one frame after Init. Each server action shows
 * a loading overlay and hides it in both the success and failure callbacks. The two grant actions
 * share one validator and differ only in asset type and prompt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalDebug : GNUIModal
    {
        [SerializeField]
        Transform m_Content;

        Texture2D texture;

        /// <summary>
        /// Every row and separator added by LoadItems, kept so ClearObjects can destroy them.
        /// </summary>
        List<GameObject> m_SettingObjList = new List<GameObject>();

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
            foreach (var obj in m_SettingObjList)
            {
                Destroy(obj);
            }
            m_SettingObjList.Clear();
        }

        void LoadItems()
        {
            AddSettingItem("Delete Cache Files", () => {
                // DeleteCache is a coroutine, so it is started on DebugManager's instance rather
                // than called directly.
                DebugManager.Instance.StartCoroutine(DebugManager.Instance.DeleteCache());
            });

            AddLine();

            AddSettingItem("Open Web View", () => {
                ModalNews.Show();
            });

            AddLine();

            AddSettingItem("Init Flag", () => {
                var loading = GlobalSceneManager.ShowLoading(true);

                ApiManager.Instance.RequestDebugInit(
                    () =>
                    {
                        if (loading != null) loading.Hide();

                        // After the server reset succeeds, the login scene is reloaded so the
                        // client starts again from the reset state.
                        GlobalSceneManager.ReloadLoginScene();
                    },
                    () =>
                    {
                        if (loading != null) loading.Hide();
                    }
                );
            });

            AddLine();

            AddSettingItem("Init Assets", () => {
                var loading = GlobalSceneManager.ShowLoading(true);

                ApiManager.Instance.RequestDebugAssetInit(
                    () =>
                    {
                        if (loading != null) loading.Hide();
                    },
                    () =>
                    {
                        if (loading != null) loading.Hide();
                    }
                );
            });

            // Accepts only text that parses as a positive int: "5" passes, while "0", "-3" and
            // "abc" are rejected. It is handed to both input modals.
            System.Func<string, bool> validate = (value) => {
                return int.TryParse(value, out int num) && num > 0;
            };

            AddLine();

            System.Action<string> cbRubyOK = (value) =>
            {
                // The value is parsed again here, and a string that fails to parse sends no
                // request; entering "100" requests a grant of 100 Ruby.
                if (int.TryParse(value, out int num))
                {
                    var loading = GlobalSceneManager.ShowLoading(true);
                    ApiManager.Instance.RequestDebugAssetGrant(ASSET.RUBY, num,
                        () =>
                        {
                            if (loading != null) loading.Hide();
                        },
                        () =>
                        {
                            if (loading != null) loading.Hide();
                        }
                    );
                }
            };

            AddSettingItem("Ruby付与", () => {
                if (GameManager.Instance.IsInGame)
                {
                    // In game, ModalInput is shown directly with the callback and validator under
                    // the cbOk and validateFunc keys; outside the game, UIManager.ShowInputModal
                    // takes them as arguments along with a prompt label.
                    IDictionary<string, object> data = new Dictionary<string, object>();

                    data.Add("cbOk", cbRubyOK);
                    data.Add("validateFunc", validate);
                    GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, data);
                    return;
                }

                UIManager.ShowInputModal("付与するRuby数", cbRubyOK, validate);
            });

            AddLine();

            // Same flow as cbRubyOK, but it grants ASSET.TICKET.
            System.Action<string> cbTicketOK = (value) =>
            {
                if (int.TryParse(value, out int num))
                {
                    var loading = GlobalSceneManager.ShowLoading(true);
                    ApiManager.Instance.RequestDebugAssetGrant(ASSET.TICKET, num,
                        () =>
                        {
                            if (loading != null) loading.Hide();
                        },
                        () =>
                        {
                            if (loading != null) loading.Hide();
                        }
                    );
                }
            };

            AddSettingItem("Ticket付与", () => {
                if (GameManager.Instance.IsInGame)
                {
                    IDictionary<string, object> data = new Dictionary<string, object>();

                    data.Add("cbOk", cbTicketOK);
                    data.Add("validateFunc", validate);
                    GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, data);
                    return;
                }

                UIManager.ShowInputModal("付与するTicket数", cbTicketOK, validate);
            });
        }

        void AddLine()
        {
            GameObject lineObj = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
            m_SettingObjList.Add(lineObj);
        }

        void AddSettingItem(string title, Action cb = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["title"] = title;
            data["OnClick"] = cb;

            var settingObj = GNUIManager.LoadUIBase("Items/SettingItem", m_Content, data);

            m_SettingObjList.Add(settingObj.gameObject);
        }

        /// <summary>
        /// The toggle starts at toggleVar; both a value change and the row's OnClick entry forward
        /// the toggle state to cb, which may be null.
        /// </summary>
        void AddSettingItemToggle(string title, bool toggleVar, Action<bool> cb = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            var settingObj = GNUIManager.LoadUIBase("Items/SettingItemToggle", m_Content, data);
            var tgl = settingObj.GetComponentInChildren<Toggle>();
            tgl.isOn = toggleVar;


            data["title"] = title;
            data["OnClick"] = new Action(() => { cb?.Invoke(tgl.isOn); });

            tgl.onValueChanged.AddListener((bool newVal) =>
            {
                cb?.Invoke(newVal);
            });



            m_SettingObjList.Add(settingObj.gameObject);
        }

        /// <summary>
        /// Picks the UI manager by whether the game is running, so the menu opens over the current
        /// scene's UI.
        /// </summary>
        public static void Show()
        {
            if (GameManager.Instance.IsInGame)
            {
                GameUIManager.ShowModal<ModalDebug>(ModalName.MODAL_DEBUG);
                return;
            }

            UIManager.ShowModal<ModalDebug>(ModalName.MODAL_DEBUG);
        }

    }
}
