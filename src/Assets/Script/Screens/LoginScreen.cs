/*
 * Runs the startup login flow and hosts the modals it needs. Awake places the splash image and
 * sets the canvas match for the orientation. Start registers this window as the modal interface
 * and then calls Login. Login starts the platform login without waiting for it, then app
 * authentication: initialized users go straight to the game login, while others first pass through
 * language selection, and both paths end with the i18n master and OnLoginChainComplete. The
 * isPlatformRequesting flag is shared by Login and _GeniusLogin, and each failure callback retries
 * its own step with no limit or delay. All modals are built under m_modalObj.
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
    /// Registered with GlobalSceneManager in Start through RegisterModalInterface(this).
    /// </summary>
    public class LoginScreen : GNUIWindow, GlobalSceneManager.IModalInterface
    {

        #region Private field

        [SerializeField]
        private Transform m_WindowWrapObj;

        /// <summary>
        /// Parent transform for every modal this window loads: language list, message, loading and
        /// generic modals.
        /// </summary>
        [SerializeField]
        private Transform m_modalObj;

        /// <summary>
        /// Resources path of the sprite assigned to the splash prefab's Image.
        /// </summary>
        private string SPLASH_SCREEN = "Custom/res/splash";

        // 言語選択画面：実体はここで持って、表示を切り替える
        private GNUIBase m_languageWindow;

        // モーダル（通常）
        private GNUIBase m_modal;

        // ローディング（通常）
        private GNUIBase m_loading;

        // Android/ioSの開発元（GooglePlay/GameCenter）のログインのリクエスト中断フラグ
        private bool isPlatformRequesting = true;
        #endregion
        #region Unity methods

        /// <summary>
        /// Sets the length of the vertical page.
        /// </summary>
        void Awake()
        {
            // The splash is loaded before the canvas match is set, so it exists from the first
            // frame.
            LoadSplashScreen();
            // Screenに合わせてシーンの表示位置を調整
            transform.parent.GetComponent<CanvasScaler>().matchWidthOrHeight = SingletonMonoBehaviour<GameManager>.Instance.individualConfig.isPortrait ? 1 : 0;
        }

        /// <summary>
        /// This renders the splash screen without any flicker | everytime a scene is changed
        /// </summary>
        void LoadSplashScreen()
        {
            // LoadPrefab parents the splash under this window's transform.
            GameObject SplashScreen = PrefabManager.LoadPrefab(ENGINE_V1_COMPONENT.SPLASH_SCREEN, transform);
            // Sibling index 0 makes the splash render first in the UI hierarchy, so later siblings
            // draw over it.
            SplashScreen.transform.SetSiblingIndex(0);
            SplashScreen.GetComponent<Image>().sprite = Resources.Load<Sprite>(SPLASH_SCREEN);
        }

        /// <summary>
        /// Use this for initialization
        /// </summary>
        public void Start()
        {
            // Init
            Init();

            // シーンをGlobalSceneManagerに登録
            GlobalSceneManager.RegisterModalInterface(this);

            // 親が居ないUIパーツを建てるコルーチンの登録
            GNUIManager.InitBaseCoroutine(this);

            // ログイン
            Login();
        }

        /// <summary>
        /// ログインチェーン完了
        /// </summary>
        public void OnLoginChainComplete()
        {
            // 空き容量のチェック
            int nRequiredFreeSpaceMb = SingletonMonoBehaviour<MasterDataManager>.Instance.GetIntConstant("required_free_space", 1);
            // Both values are compared as megabytes, going by their names. Example: required 500,
            // available 300 shows the message, and the first scene opens only after OK is pressed,
            // because no cancel callback is given.
            int nCurrentFreeSpaceMb = DeviceUtil.GetAvailableSpace();
            if (nCurrentFreeSpaceMb < nRequiredFreeSpaceMb)
            {
                // 不足の場合は、メッセージを表示してからホーム画面を開く
               ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("NOT_ENOUGH_AVAILABLE_SPACE"), "", () =>
                   {
                       AppManager.Instance.OpenFirstScene(); 
                   }, null, true);
            }
            else
            {
                // ホーム画面を開く
                AppManager.Instance.OpenFirstScene();
            }
        }

        #endregion

        #region Login

        /// <summary>
        /// ログインチェーン
        /// </summary>
        private void Login()
        {

            // GooglePlay/GameCenterにログイン
            LoginManager.LoginType loginType = LoginManager.LoginType.NONE;

            // The login type is always GGPS here, whatever the platform.
            loginType = LoginManager.LoginType.GGPS;

            // Set before the request so _GeniusLogin waits; the success and failure callbacks both
            // clear it, so the game login goes ahead whatever the platform result.
            isPlatformRequesting = true;

            SingletonMonoBehaviour<LoginManager>.Instance.PlatformLogin(loginType, () =>
            {
                isPlatformRequesting = false;
            }, () =>
            {
                isPlatformRequesting = false;
            });

            // アプリ認証 → ユーザー情報の取得
            GNUIBase loading = GlobalSceneManager.ShowLoading(true);
            // Only a success callback is passed, so the loading modal is hidden only on success.
            SingletonMonoBehaviour<LoginManager>.Instance.OauthLogin(() =>
            {

                if (loading != null)
                {
                    loading.Hide();
                }

                // Decides between the direct game login and language selection first; the language
                // path also reaches GeniusLogin, through RequestLanguageSelect or the language
                // window's close callback.
                if (NetworkManager.Instance.IsInitializedUser)
                {
                    // アプリ認証に成功かつユーザー情報登録済みの場合
                    // → ゲームログインへ
                    GeniusLogin(OnLoginChainComplete);
                }
                else
                {
                    // アプリ認証に成功かつユーザー情報未登録の場合
                    // → 言語選択画面を表示
                    LanguageSelect(() =>
                    {
                        // 言語セット成功時に
                        //ゲームログインへ
                        OnLoginChainComplete();
                    });
                }
            });
        }


        /// <summary>
        /// 言語選択画面
        /// </summary>
        /// <param name="OnFinish">On finish.</param>
        private void LanguageSelect(Action OnFinish)
        {
            // リストを取得できていたら
            if (SingletonMonoBehaviour<MasterDataManager>.Instance.LanguageList.Count > 0)
            {
                // １件だけの場合は、自動選択
                if (SingletonMonoBehaviour<MasterDataManager>.Instance.LanguageList.Count == 1)
                {
                    // With exactly one language the list is skipped and its id is sent straight
                    // away.
                    int languageId = SingletonMonoBehaviour<MasterDataManager>.Instance.LanguageList[0].LanguageId;
                    // 言語選択のリクエスト
                    RequestLanguageSelect(languageId, OnFinish);
                }
                else
                {
                    // 言語選択画面を表示
                    ShowLanguageWindow(() =>
                    {
                        // Runs from the language window's onClose, which fires only after the
                        // server accepts the chosen language.
                        GeniusLogin(OnFinish);
                    });
                }
            }
            else
            {
                // 言語リスト取得通信
                SingletonMonoBehaviour<ApiManager>.Instance.RequestLanguageList(() =>
                {
                    // リストの件数が１の場合は、自動選択
                    if (SingletonMonoBehaviour<MasterDataManager>.Instance.LanguageList.Count == 1)
                    {
                        int languageId = SingletonMonoBehaviour<MasterDataManager>.Instance.LanguageList[0].LanguageId;
                        // 言語選択のリクエスト
                        RequestLanguageSelect(languageId, OnFinish);
                    }
                    else
                    {
                        // 言語選択画面を表示
                        ShowLanguageWindow(() =>
                        {
                            GeniusLogin(OnFinish);
                        });
                    }
                }, () =>
                {
                    // On a failed list request the whole method runs again; the list is still
                    // empty, so it requests again.
                    LanguageSelect(OnFinish);
                });
            }
        }



        /// <summary>
        /// ゲームへのログインチェーン
        /// </summary>
        private void GeniusLogin(Action OnFinish)
        {
            // ログインチェーン
            StartCoroutine(_GeniusLogin(OnFinish));
        }



        /// <summary>
        /// ゲームバックエンドへのログインチェーン
        /// </summary>
        /// <param name="OnFinish">On finish.</param>
        private IEnumerator _GeniusLogin(Action OnFinish)
        {
            // Android/iOSの開発元（GooglePlay/GameCenter）のログインのリクエスト中断中はログインのリクエストを待たせておく
            while (isPlatformRequesting)
            {
                // Waits one frame per pass until the platform login has answered.
                yield return null;
            }

            // ログイン通信
            GNUIBase loading = GlobalSceneManager.ShowLoading(true);
            // On success the loading modal is hidden and the i18n master is fetched; on failure
            // GeniusLogin starts a new coroutine, which shows a new loading modal.
            SingletonMonoBehaviour<ApiManager>.Instance.RequestLogin(() =>
            {
                // ログイン成功
                // ローディングを非表示
                if (loading != null)
                {
                    loading.Hide();
                }
                // 国際化マスターを取得
                RequestI18nMaster(OnFinish);
                // Runs after RequestI18nMaster returns. On a cache hit OnFinish has already run
                // synchronously by then, so the first scene is opened before the timers start.
                SingletonMonoBehaviour<UserDataManager>.Instance.ActivateAllTimer();
            }, () =>
            {
                // ログイン失敗
                // ローディングを非表示
                if (loading != null)
                {
                    loading.Hide();
                }
                GeniusLogin(OnFinish);
            });
        }



        /// <summary>
        /// 国際化マスター通信
        /// </summary>
        /// <param name="OnFinish">On finish.</param>
        private void RequestI18nMaster(Action OnFinish = null)
        {
            // 現在の言語idから該当する国際化テキスト一覧を取得する
            // キャッシュがあればそれをロードして、キャッシュが無ければ、通信を行う
            bool isSuccessLoadI18n = SingletonMonoBehaviour<MasterDataManager>.Instance.LoadLocalI18n(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId);
            // A cache hit completes at once without any network request.
            if (isSuccessLoadI18n)
            {
                if (OnFinish != null)
                {
                    OnFinish();
                }
            }
            else
            {
                //キャッシュの取得に失敗した場合は通信を行い、国際化テキストを取得する
                SingletonMonoBehaviour<ApiManager>.Instance.RequestI18nMaster(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId, () =>
                {
                    if (OnFinish != null)
                    {
                        OnFinish();
                    }
                }, () =>
                {
                    // Retries with the same OnFinish until the request succeeds.
                    RequestI18nMaster(OnFinish);
                });
            }
        }

        #endregion

        #region Modal

        /// <summary>
        /// Shows the package name window.
        /// </summary>
        /// <param name="onClose">On close.</param>
        public void ShowPackageName(Action onClose = null)
        {
        }

        /// <summary>
        /// Shows the language window.
        /// </summary>
        /// <param name="onClose">On close.</param>
        public void ShowLanguageWindow(Action onClose = null)
        {
            // The option list below is built from this same list, so the selected index idx maps
            // back to the matching language.
            List<LanguageMasterData> langList = SingletonMonoBehaviour<MasterDataManager>.Instance.LanguageList;
            Action<int> OnLangSelect = (int idx) => {
                LanguageMasterData lang = langList [idx];
                GNUIBase loading = GlobalSceneManager.ShowLoading (true);
                SingletonMonoBehaviour<ApiManager>.Instance.RequestLanguageSelect (lang.LanguageId, () => {
                    // On success the loading modal is hidden and onClose continues the chain; on
                    // failure only the loading modal is hidden, so the chain does not continue
                    // from that selection.
                    loading?.Hide ();
                    onClose?.Invoke ();
                }, loading.Hide);                
            };

            // The null-conditional on defLang gives a null defaultValue when no default language
            // is returned.
            LanguageMasterData defLang = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDefaultLanguage ();

            // allowHide is false, so the list is passed to the modal with no hide option and the
            // user must make a choice.
            var param = new Dictionary<string, object>() {
                { "message", "Choose your language" }, { "defaultValue", defLang?.Title }, 
                { "onSelect", OnLangSelect },
                { "options", langList.Select(l => l.Title).ToList() },
                { "allowHide", false }
            };

            // The list modal is loaded under m_modalObj and is not stored in m_languageWindow.
            GNUIManager.LoadUIBase<ModalList>(ModalName.MODAL_LIST, m_modalObj, param, true);
        }

        /// <summary>
        /// Hides the language window.
        /// </summary>
        public void HideLanguageWindow()
        {
            // Does nothing when no window reference is held.
            if(m_languageWindow != null)
            {
                m_languageWindow.Hide();
            }
        }

        /// <summary>
        /// Shows the message modal.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="title">Title.</param>
        /// <param name="cbOk">On touch ok.</param>
        /// <param name="cbCancel">On touch cancel.</param>
        /// <param name="hideOtherModals">If set to <c>true</c> hide other modals.</param>
        public void ShowMessageModal(string message, string title = "", Action cbOk = null, Action cbCancel = null, bool hideOtherModals = true)
        {

            // The modal receives only the OK callback and the message.
            var param = new Dictionary<string, object>() { {"cbOk", cbOk }, { "message", message } };

            GNUIManager.LoadUIBase<ModalMessage>(ModalName.MODAL_MESSAGE, m_modalObj, param, true);
        }

        /// <summary>
        /// Shows the shop.
        /// </summary>
        /// <param name="param">Parameter.</param>
        public void ShowShop(IDictionary<string, object> param)
        {
        }

        /// <summary>
        /// The loading modal is kept in m_loading so HideLoading can close it later.
        /// </summary>
        public GNUIBase ShowLoading(bool hideOtherModals = true)
        {

            IDictionary<string, object> param = new Dictionary<string, object>();

            // Loaded with no parameters, then initialised with an empty dictionary.
            m_loading = GNUIManager.LoadUIBase(ModalName.MODAL_LOADING, m_modalObj, null, false);
            GNUIManager.InitialiseUI(m_loading, param, null);

            return m_loading;
        }

        /// <summary>
        /// Shows the modal.
        /// </summary>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <param name="name">Name.</param>
        /// <param name="param">Parameter.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="hideOtherModals">If set to <c>true</c> hide other modals.</param>
        public GNUIBase ShowModal<T>(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true) where T : GNUIBase
        {
            GNUIBase modal = null;

            // The modal type T is loaded under m_modalObj and returned to the caller.
            modal = GNUIManager.LoadUIBase<T>(name, m_modalObj, param, true);

            return modal;
        }

        /// <summary>
        /// Hides the loading.
        /// </summary>
        /// <param name="onHide">On hide.</param>
        public void HideLoading(Action onHide = null)
        {
            // With no loading modal held, onHide is invoked directly so the caller's continuation
            // still runs.
            if (m_loading)
            {
                m_loading.Hide(onHide);
            }
            else
            {
                onHide?.Invoke();
            }
        }

        /// <summary>
        /// 言語選択のリクエスト
        /// </summary>
        /// <param name="languageId">Language identifier.</param>
        /// <param name="OnFinish">On finish.</param>
        private void RequestLanguageSelect(int languageId, Action OnFinish)
        {
            GNUIBase loading = GlobalSceneManager.ShowLoading(true);
            // On success the loading modal is hidden, the language window is hidden and the game
            // login starts; on failure the same language id is sent again.
            SingletonMonoBehaviour<ApiManager>.Instance.RequestLanguageSelect(languageId, () =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }

                // 言語選択画面を非表示
                HideLanguageWindow();

                // ログイン
                GeniusLogin(OnFinish);
            }, () =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }

                // 言語選択のリクエスト
                RequestLanguageSelect(languageId, OnFinish);
            });
        }

        #endregion

    }
}
