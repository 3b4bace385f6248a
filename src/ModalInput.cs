/*
 * Shows a modal with a title, a message and a text input, all configured from the Data dictionary
 * read in Init. Every edit copies the field's text into m_text and runs the validator again. The
 * OK button is enabled only when the validator accepts the text or when no validator is given. OK
 * passes m_text to the callback and hides the modal, while cancel from the block button hides it
 * only when allowHide is true. The static Show overloads pick the in-game or regular UI manager
 * and build the parameter keys that Init reads.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace QuavoTo
{
    /// <summary>
    /// 入力ボックス付きモーダル
    /// </summary>
    public class ModalInput : GNUIModal
    {
        /// <summary>
        /// タイトル
        /// </summary>
        [SerializeField] Text m_title;

        /// <summary>
        /// メッセージ
        /// </summary>
        [SerializeField] Text m_message;

        /// <summary>
        /// 入力コンポーネント
        /// </summary>
        [SerializeField] InputField m_inputField;

        /// <summary>
        /// OKボタン
        /// </summary>
        [SerializeField] Button m_okButton;

        /// <summary>
        /// Looked up by name in Init; pressing it counts as a cancel.
        /// </summary>
        Button BtnBlock;
        const string BTN_BLOCK = "block";

        /// <summary>
        /// バリデート関数
        /// </summary>
        Func<string, bool> validateFunc;

        /// <summary>
        /// 入力値
        /// </summary>
        string m_text = "";

        /// <summary>
        /// When false, OnCancel returns without hiding the modal.
        /// </summary>
        bool allowHide = true;

        Action<string> cbOK = null;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Init()
        {
            base.Init();
            string title = "";
            string message = "";
            string placeholder = "";
            string defaultValue = "";
            // With no serialized OK button, the references are found by child name instead, and
            // Remap also attaches the OK click listener.
            if (!m_okButton)
                Remap();
            // Every key is optional. Missing keys fall back to empty strings, no callback, no
            // validator and allowHide true, but values that are present are cast directly and must
            // have the expected type.
            if (this.Data != null)
            {
                title = Data.ContainsKey("title") ? (string)this.Data["title"] : "";
                message = Data.ContainsKey("message") ? (string)this.Data["message"] : "";
                placeholder = Data.ContainsKey("placeholder") ? (string)this.Data["placeholder"] : "";
                defaultValue = Data.ContainsKey("defaultValue") ? (string)this.Data["defaultValue"] : "";
                cbOK = Data.ContainsKey("cbOk") ? (Action<string>)this.Data["cbOk"] : null;
                validateFunc = Data.ContainsKey("validateFunc") ? (Func<string, bool>)this.Data["validateFunc"] : null;
                allowHide = Data.ContainsKey("allowHide") ? (bool)this.Data["allowHide"] : true;
            }
            // Validation runs on the default value before any edit, so the OK button can start out
            // disabled.
            m_text = defaultValue;
            ValidateInputField();
            m_title.SetText(title);
            m_message.SetText(message);
            m_inputField.placeholder.GetComponent<Text>().text = placeholder;
            m_inputField.text = defaultValue;

            // 入力コンポーネントのイベントリスナーを設定
            m_inputField.onValueChanged.AddListener(delegate (string str)
            {
                m_text = m_inputField.text;
                ValidateInputField();
            });

            BtnBlock = transform.Child<Button>(BTN_BLOCK);
            if (BtnBlock)
                BtnBlock.onClick.AddListener(OnCancel);
            // The title object is hidden when its text is empty.
            m_title.gameObject.SetActive(!string.IsNullOrEmpty(m_title.text));
        }

        /// <summary>
        /// Example: with a validator that requires non-empty text, "" disables OK and "a" enables
        /// it.
        /// </summary>
        void ValidateInputField()
        {
            if (validateFunc != null)
            {
                if (validateFunc(m_text))
                {
                    m_okButton.interactable = true;
                }
                else
                {
                    m_okButton.interactable = false;
                }
            }
            else
            {
                m_okButton.interactable = true;
            }
        }

        /// <summary>
        /// OKボタンを押して終了
        /// </summary>
        public void OnOk()
        {
            if (cbOK != null)
            {
                cbOK(m_text);
            }
            Hide();
        }

        /// <summary>
        /// キャンセルして終了
        /// </summary>
        public void OnCancel()
        {
            // Cancelling is ignored when allowHide was passed as false.
            if (!allowHide) return;
            Hide();
        }

        /// <summary>
        /// UIインスタンスをマップ
        /// </summary>
        override public void Remap()
        {
            GenericBtnsMap();
            // First throws if no child has this name; passing true to GetComponentsInChildren
            // includes inactive children in the search.
            this.m_okButton = this.gameObject.GetComponentsInChildren<Button>(true)
                .First<Button>(delegate (Button e) { return e.name == "m_okButton"; });
            // The OK listener is attached only here, so OnOk is wired to the button only when
            // Remap runs.
            this.m_okButton.onClick.AddListener(() => { OnOk(); });
            this.m_title = this.gameObject.GetComponentsInChildren<Text>(true)
                .First<Text>(delegate (Text e) { return e.name == "m_title"; });
            this.m_message = this.gameObject.GetComponentsInChildren<Text>(true)
                .First<Text>(delegate (Text e) { return e.name == "m_message"; });
            this.m_inputField = this.gameObject.GetComponentsInChildren<InputField>(true)
                .First<InputField>(delegate (InputField e) { return e.name == "m_inputField"; });
        }

        /// <summary>
        /// モーダル表示
        /// </summary>
        /// <param name="paramList">パラメーター</param>
        /// ・"title":タイトル
        /// ・"message":メッセージ
        /// ・"placeholder":プレースホルダー
        /// ・"defaultValue":テキストボックスデフォルト値 (デフォルトは"")
        /// ・"cbOk":終了時処理。入力ボックスの値を引数にできる
        /// ・"validateFunc":バリデート関数。Nullの場合は常に有効(デフォルトはnull)
        /// ・"allowHide":キャンセルで閉じられるか (デフォルトはtrue)
        /// <param name="callback">遷移後の処理</param>
        /// <param name="hideOthers"></param>
        public static void Show(IDictionary<string, object> paramList = null, Action<IDictionary<string, object>> callback = null, bool hideOthers = true)
        {
            // Uses the in-game UI manager while a game is running and the regular UI manager
            // otherwise.
            if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
            {
                GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, paramList, callback, hideOthers);
            }
            else
            {
                UIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, paramList, callback, hideOthers);
            }
        }
        /// <summary>
        /// Convenience overload that sets no placeholder and no validator, so OK is always enabled,
        /// allowHide defaults to true and no transition callback is passed.
        /// </summary>
        public static void Show(string message, string title = "", string defaultValue = "", Action<string> onFinish = null, bool hideOthers = true)
        {
            IDictionary<string, object> paramList = new Dictionary<string, object>();
            paramList.Add("title", title);
            paramList.Add("message", message);
            paramList.Add("defaultValue", defaultValue);
            paramList.Add("cbOk", onFinish);
            Show(paramList, hideOthers: hideOthers);
        }
    }
}
