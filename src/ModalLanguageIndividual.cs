/*
 * Language picker that uses a dropdown instead of a list. Show loads the prefab, adds this
 * component and hands it to the in-game or regular UI manager. LoadUI fills the dropdown from the
 * master language list, preselects the user's current language and wires every child button, so
 * that a button named BtnSelect would invoke Select. Select sends the chosen language to the
 * server and reloads the login scene on success.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// 言語選択モーダル
    /// </summary>
    public class ModalLanguageIndividual : GNUIModal
    {
        Dropdown langsDropDown;

        Action onClose;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Init()
        {
            base.Init();
            LoadUI();
        }

        void LoadUI()
        {
            langsDropDown = GetComponentInChildren<Dropdown>();
            langsDropDown.options = MasterDataManager.Instance.LanguageList.Select(language => new Dropdown.OptionData(language.Title)).ToList();
            // FindIndex returns -1 when the user's current language is not in the list.
            langsDropDown.value = MasterDataManager.Instance.LanguageList.FindIndex(
                lang => lang.LanguageId == UserDataManager.Instance.UserStatus.LanguageId);


            gameObject.GetComponentsInChildren<Button>().ForEach(delegate (Button button) {
                button.onClick.AddListener(delegate () {
                    // Every button plays the punch-scale animation on click, whether or not its
                    // name matches.
                    iTween.PunchScale(button.gameObject, new Vector3(0.8f, 0.5f, 0.0f), 0.4f);
                    // Strips the "Btn" prefix so that Invoke calls the method of that name with no
                    // delay.
                    if (button.name.Left(3) == "Btn")
                        Invoke(button.name.Substring(3), 0f);
                });
            });
        }

        /// <summary>
        /// モーダルを非表示する
        /// </summary>
        void Close()
        {
            // onClose runs from the Hide callback.
            Hide(delegate () {
                if (onClose != null)
                    onClose();
            });
        }

        void RequestLanguageSelect(int languageId)
        {
            var loading = GlobalSceneManager.ShowLoading();
            ApiManager.Instance.RequestLanguageSelect(languageId, delegate () {
                if (loading != null)
                    loading.Hide();
                GlobalSceneManager.ReloadLoginScene();
            }, delegate ()
            {
                if (loading != null)
                    loading.Hide();
            });
        }

        void Select()
        {
            // The dropdown index maps straight into LanguageList, because the options were built
            // from it in the same order.
            var language = MasterDataManager.Instance.LanguageList[langsDropDown.value];
            RequestLanguageSelect(language.LanguageId);
        }

        /// <summary>
        /// モーダル表示
        /// </summary>
        /// <param name="onClose">遷移後の処理</param>
        public static void Show(Action onClose = null)
        {
            var modalObj = SingletonMonoBehaviour<GameManager>.Instance.IsInGame ? SingletonMonoBehaviour<GameUIManager>.Instance.ModalWrap : SingletonMonoBehaviour<UIManager>.Instance.m_ModalObj;
            PrefabManager.LoadPrefab(ModalName.MODAL_LANGUAGE, modalObj, delegate (GameObject instance) {
                ModalLanguageIndividual modal = instance.AddComponent<ModalLanguageIndividual>();
                // onClose is only set when one is given.
                if(onClose != null)
                    modal.onClose = onClose;
                if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
                {
                    GameUIManager.ShowModal(modal);
                }
                else
                {
                    UIManager.ShowModal(modal);
                }
            });
        }
    }
}
