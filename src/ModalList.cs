/*
 * Dropdown modal configured from the Data dictionary after the first frame. It remaps children by
 * name, fills in the title, message and options, preselects the default value and shows the hide
 * button according to allowHide. Select passes the chosen index to onSelect and hides the modal,
 * while the block button cancels, which hides it only when allowHide is true. Both Show overloads
 * pass false for hideOthers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// ドロップダウンリスト付きモーダル
    /// </summary>
    public class ModalList : GNUIModal
    {
        private const string BTN_BLOCK = "block";

        /// <summary>
        /// タイトル
        /// </summary>
        [SerializeField] Text title;

        /// <summary>
        /// メッセージ
        /// </summary>
        [SerializeField] Text message;

        /// <summary>
        /// ドロップダウンリスト
        /// </summary>
        [SerializeField] Dropdown dropdownField;

        Action<int> onSelect = null;

        /// <summary>
        /// 最初のフレーム描画後の一度だけ実行されるメソッド
        /// </summary>
        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            Remap();
            if (this.Data != null)
            {
                title?.SetText(Data.GetValueOrDefault("title")?.ToString());
                message.SetText(Data.GetValueOrDefault("message")?.ToString());
                // The callback is cast directly from Data and may be null, which Select allows
                // for.
                onSelect = (Action<int>)Data.GetValueOrDefault("onSelect");
                // The values for allowHide and options are cast without a default, so the
                // dictionary must contain them.
                transform.Child<Button>("BtnHide", true)?.gameObject.SetActive((bool)Data.GetValueOrDefault("allowHide"));

                dropdownField.options = ((List<string>)Data.GetValueOrDefault("options"))
                    .Select(i => new Dropdown.OptionData(i))
                    .ToList();
                // Example: options ["A","B","C"] with defaultValue "B" select index 1. With no
                // match, index 0 stays selected, and if an option repeats, the last match wins.
                int idx = 0;
                var opts = ((List<string>)Data.GetValueOrDefault("options"));
                for (int i = 0; i < opts.Count; i++)
                {
                    if (opts[i] == (string)Data.GetValueOrDefault("defaultValue"))
                        idx = i;
                }
                dropdownField.value = idx;
            }
            // The block button is found by name and counts as a cancel.
            transform.Child<Button>(BTN_BLOCK, true)?.onClick.AddListener(OnCancel);
            title?.gameObject.SetActive(!string.IsNullOrEmpty(title.text));
        }

        /// <summary>
        /// キャンセルして終了
        /// </summary>
        public void OnCancel()
        {
            if (!(bool)Data["allowHide"]) return;
            Hide();
        }

        /// <summary>
        /// インスタンスをマップ
        /// </summary>
        override public void Remap()
        {
            GenericBtnsMap();
            this.title = transform.Child<Text>("m_title", true);
            this.message = transform.Child<Text>("m_message", true);
            this.dropdownField = transform.Child<Dropdown>("m_dropdown", true);
        }

        /// <summary>
        /// 選択項目決定して終了
        /// </summary>
        public void Select()
        {
            // Reports the dropdown's index, which lines up with the order of the options list.
            onSelect?.Invoke(dropdownField.value);
            this.Hide();
        }

        /// <summary>
        /// モーダル表示
        /// </summary>
        /// <param name="paramList">パラメーター</param>
        /// ・"title":タイトル
        /// ・"message":メッセージ
        /// ・"options":選択肢のリスト
        /// ・"defaultValue":初期選択する項目
        /// ・"onSelect":選択時処理。選択された項目の番号を引数にできる
        /// ・"allowHide":キャンセルで閉じられるか
        /// <param name="callback">遷移後の処理</param>
        public static void Show(IDictionary<string, object> paramList = null, Action<IDictionary<string, object>> callback = null)
        {
            if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
            {
                GameUIManager.ShowModal<ModalList>(ModalName.MODAL_LIST, paramList, callback, false);
            }
            else
            {
                UIManager.ShowModal<ModalList>(ModalName.MODAL_LIST, paramList, callback, false); 
            }
        }

        /// <summary>
        /// Fills every key that the Data reader casts, so allowHide and options are always present.
        /// </summary>
        public static void Show(string message, List<string> options, string title = "", string defaultValue = "", Action<int> onSelect = null, bool allowHide = true)
        {
            IDictionary<string, object> paramList = new Dictionary<string, object>();
            paramList.Add("title", title);
            paramList.Add("message", message);
            paramList.Add("defaultValue", defaultValue);
            paramList.Add("onSelect", onSelect);
            paramList.Add("options", options);
            paramList.Add("allowHide", allowHide);
            Show(paramList);
        }
    }
}
