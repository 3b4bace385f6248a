/*
 * Loads one scene at a time additively, tracks which scene is current, and routes modal, loading,
 * shop and language-selection requests to whichever UI layer is available. LoadScene records the
 * target as current at once and stores its callback in a static map keyed by scene name. On the
 * next frame it unloads the previous scene and starts LoadSceneRoutine; once the new scene is
 * active, the stored callback runs and registered responders receive OnSceneLoaded. Repeat
 * requests for a scene that is still loading are merged into its map entry instead of starting a
 * second load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuavoTo
{
    public class GlobalSceneManager : SingletonMonoBehaviour<GlobalSceneManager>
    {

        // Static Dictionary for tracking ongoing scene loads
        private static Dictionary<string, Action> m_loadingScenes = new Dictionary<string, Action>();

        /// <summary>
        /// The responder is the interface for any scene that wants to implement the GlobalSceneManager to recieve hints
        /// of events occurring in it.
        /// </summary>
        private static List<GlobalSceneResponder> m_responders;

        public enum HidingModalsOverride
        {
            DISABLED = 0,
            TRUE,
            FALSE,
        };

        /// <summary>
        /// Fallback UI contract set through RegisterModalInterface; the static Show helpers forward
        /// to it, and ShowModal uses it only when neither the in-game UI nor UIManager is
        /// available.
        /// </summary>
        public interface IModalInterface
        {
            void ShowMessageModal(string message, string title = "", Action cbOk = null, Action cbCancel = null, bool hideOtherModals = true);
            void ShowShop(IDictionary<string, object> param);
            GNUIBase ShowLoading(bool hideOtherModals = true);
            GNUIBase ShowModal<T>(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true) where T : GNUIBase;
        };

        public static HidingModalsOverride overrideBackHidingModals = HidingModalsOverride.DISABLED;

        /// <summary>
        /// This function adds a responder to the static list of responders.
        /// </summary>
        /// <param name="responder">Responder.</param>
        public static void RegisterResponder(GlobalSceneResponder responder)
        {
            // The list is created lazily and duplicates are ignored, so a responder registered
            // twice still gets one OnSceneLoaded call per load.
            if (m_responders == null)
            {
                m_responders = new List<GlobalSceneResponder>();
            }
            if (!m_responders.Contains(responder))
            {
                m_responders.Add(responder);
            }
        }

        public static void UnregisterResponder(GlobalSceneResponder responder)
        {
            // Calling this before any registration does nothing, and removing an absent responder
            // leaves the list unchanged.
            if (m_responders != null)
            {
                m_responders.Remove(responder);
            }
        }

        /// <summary>
        /// Name of the scene most recently requested through LoadScene; it is set before that scene
        /// finishes loading and stays null until the first load.
        /// </summary>
        private string m_currentScene;

        private static List<string> m_scenesInBuild;

        public void Awake()
        {
            // A duplicate manager destroys only its own component, not its GameObject, so only one
            // GlobalSceneManager stays active.
            if (this != SingletonMonoBehaviour<GlobalSceneManager>.Instance)
            {
                Destroy(this);
                return;
            }
        }

        public void Start()
        {
            // Skipped when LoginScene is not in the build, in which case this manager loads no
            // scene on start.
            if (HasLoginScene())
            {
                LoadScene("LoginScene", null);
            }
        }

        public bool IsMainScene()
        {
            return IsCurrentScene("MainScene") || IsCurrentScene("TabletMainScene") || IsCurrentScene("IPhoneXScene");
        }

        public bool IsCurrentScene(string name)
        {
            return string.Equals(name, m_currentScene);
        }

        public static void ReloadLoginScene()
        {
            if (string.IsNullOrEmpty(SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene)
              || !SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene.Equals("LoginScene"))
            {
                LoadScene("LoginScene");
            }
            else
            {
                // When LoginScene is already current, LoadScene would return early, so it is
                // unloaded and m_currentScene is cleared first; the cleared value also stops
                // LoadScene from trying to unload it a second time.
                ExecuteOnNextFrame(() =>
                {
                    UnloadScene("LoginScene");
                    SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene = null;
                    LoadScene("LoginScene");
                });
            }
        }

        public static void LoadMainScene(Action executeOnLoad = null)
        {
            GameManager.FixPortrait();
            LoadScene("MainScene", executeOnLoad);
        }
        public static bool IsTablet()
        {
            // Dividing the long side by the short side makes the result independent of
            // orientation: 2048x1536 gives 1.33 and counts as a tablet, while 1920x1080 gives 1.78
            // and does not.
            float width = Mathf.Max(Screen.width, Screen.height);
            float height = Mathf.Min(Screen.width, Screen.height);
            var aspect_ratio = width / height;
            return aspect_ratio < 1.46f;
        }

        public static void LoadGameScene(Action executeOnLoad = null)
        {
            LoadScene("GameScene", executeOnLoad);
        }

        public static void LoadMinigamesScene(Action executeOnLoad = null)
        {
            LoadScene("MiniGamesScene", executeOnLoad);
        }

        public static void LoadIndividualScene(Action executeOnLoad = null)
        {
            LoadScene("IndividualScene", executeOnLoad);
        }

        public static bool HasLoginScene()
        {
            return IsSceneExists("LoginScene");
        }

        static bool IsSceneExists(string scene)
        {
            return Application.CanStreamedLevelBeLoaded(scene);
        }

        private  static IEnumerator OnNextFrame(Action f)
        {
            yield return null;
            f();
        }

        /// <summary>
        /// f runs one frame later on the singleton's coroutine; if that object is disabled or
        /// destroyed in the meantime, f does not run.
        /// </summary>
        static void ExecuteOnNextFrame(Action f)
        {
            var instance = SingletonMonoBehaviour<GlobalSceneManager>.Instance;
            instance.StartCoroutine(OnNextFrame(f));
        }

        private static IEnumerator LoadSceneRoutine(string name, Action executeOnLoad)
        {
            // Additive mode leaves other loaded scenes in place, and LoadScene unloads the
            // previous scene itself before this routine starts.
            var async = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);

            while (!async.isDone)
            {
                yield return null;
            }
            var scene = SceneManager.GetSceneByName(name);
            if (scene.IsValid())
            {
                // As the active scene, the new scene receives objects instantiated afterwards.
                SceneManager.SetActiveScene(scene);
            }

            if (executeOnLoad != null)
            {
                // The callback is delayed one more frame after loading completes; when called from
                // LoadScene the callback is never null, so that delay always happens there.
                ExecuteOnNextFrame(executeOnLoad);
            }
        }

        private static void LoadScene(string scene, Action executeOnLoad = null)
        {
            Action prevLoading;
            // A load for this scene is already pending, so the new callback is chained after any
            // stored one. For example, LoadScene("GameScene", A) followed by
            // LoadScene("GameScene", B) before completion stores an action that runs A then B; if
            // A was null, B alone is stored.
            if (m_loadingScenes.TryGetValue(scene, out prevLoading))
            {
                // Something is loading.
                if (executeOnLoad != null)
                {
                    m_loadingScenes[scene] = prevLoading == null ? executeOnLoad : new Action(() =>
                    {
                        prevLoading();
                        executeOnLoad();
                    });
                }
                return;
            }
            // Target scene is already set.
            if (!string.IsNullOrEmpty(SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene)
                && SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene.Equals(scene))
            {
                if (executeOnLoad != null)
                {
                    executeOnLoad();
                }
                return;
            }
            // Scene doesn't even exist.
            if (!IsSceneExists(scene))
            {
                // For a scene that is not in the build, the callback still runs at once and
                // m_currentScene is left unchanged.
                if (executeOnLoad != null)
                {
                    executeOnLoad();
                }
                return;
            }
            var sceneToUnload = SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene;
            SingletonMonoBehaviour<GlobalSceneManager>.Instance.m_currentScene = scene;
            // Only the completion callback below removes this entry, so every further request for
            // this scene is merged into it until then.
            m_loadingScenes.Add(scene, executeOnLoad);
            // Need to set m_currentScene before unloading current scene, others might want to use it.
            ExecuteOnNextFrame(() =>
            {
                // Prevent unloading current scene if current scene is empty.
                if (!string.IsNullOrEmpty(sceneToUnload))
                {
                    UnloadScene(sceneToUnload);
                }
                // On completion the action is looked up again instead of using executeOnLoad, so
                // callbacks chained while the scene was loading also run.
                SingletonMonoBehaviour<GlobalSceneManager>.Instance.StartCoroutine(LoadSceneRoutine(scene, () =>
                {
                    Action action;
                    if (m_loadingScenes.TryGetValue(scene, out action))
                    {
                        if (action != null)
                        {
                            action();
                        }
                        m_loadingScenes.Remove(scene);
                    }
                    // Call all the saved match state responders.
                    if (m_responders != null)
                    {
                        // Responders are notified after the load callback for each completed load,
                        // including the initial LoginScene.
                        foreach (GlobalSceneResponder responder in m_responders)
                        {
                            responder.OnSceneLoaded(scene);
                        }
                    }
                }));
            });
        }

        private static void UnloadScene(string scene)
        {
            // Unloads the scene synchronously, then lets Resources.UnloadUnusedAssets free assets
            // that are no longer referenced once the scene is gone.
            SceneManager.UnloadScene(scene);
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Set only by RegisterModalInterface; while it is null, ShowMessageModal and ShowShop do
        /// nothing and ShowLoading returns null.
        /// </summary>
        static IModalInterface modalInterface = null;

        public static void ShowMessageModal(string message, string title = "", Action cbOk = null, Action cbCancel = null, bool hideOtherModals = true)
        {
            if (modalInterface != null)
                modalInterface.ShowMessageModal(message, title, cbOk, cbCancel, hideOtherModals);
        }

        public static GNUIBase ShowLoading(bool hideOtherModals = true)
        {
            if (modalInterface != null)
            {
                return modalInterface.ShowLoading(hideOtherModals);
            }
            return null;
        }

        public static void ShowShop(IDictionary<string, object> param, bool showHeader = false)
        {
            if (modalInterface != null)
            {
                // param must be non-null and must not already contain a showHeader key, because
                // Add on a standard Dictionary throws for a duplicate key.
                param.Add("showHeader", showHeader);
                modalInterface.ShowShop(param);
            }
        }

        public static GNUIBase ShowModal<T>(string name, IDictionary<string, object> param = null, Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true) where T : GNUIBase
        {

            // Uses the first available UI layer: GameUIManager while a GameManager exists and
            // reports IsInGame, otherwise UIManager if it is instantiated, otherwise the
            // registered interface, and null when none of these applies.
            if (SingletonMonoBehaviour<GameManager>.IsInstantiated() && SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
            {
                return GameUIManager.ShowModal<T>(name, param, callback, hideOtherModals);
            }
            else if (SingletonMonoBehaviour<UIManager>.IsInstantiated())
            {
                return UIManager.ShowModal<T>(name, param, callback, hideOtherModals);
            }
            else if (modalInterface != null)
            {
                return modalInterface.ShowModal<T>(name, param, callback, hideOtherModals);
            }
            return null;
        }

        public static void ShowChangeLanguage(Action onChanged = null)
        {
            var langList = SingletonMonoBehaviour<MasterDataManager>.Instance.LanguageList;
            var currentLang = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDefaultLanguage();
            ModalList.Show(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("CHOOSE_LANGUAGE"),
                langList.Select((LanguageMasterData l) => {
                    return l.Title;
                }).ToList(),
                "",
                currentLang?.Title,
                (int idx) =>
                {
                    var selLang = langList[idx];
                    Debug.LogFormat("Lang selected:{0}", selLang.Title);
                    // Choosing the current language closes the list without a save, request or
                    // reload.
                    if (selLang == SingletonMonoBehaviour<MasterDataManager>.Instance.CurrentLanguage)
                    {
                        return;
                    }
                    var loading = GlobalSceneManager.ShowLoading();
                    // Saving is requested first, and only after it succeeds is the language change
                    // sent; after that succeeds, local save data is deleted and the login scene is
                    // reloaded unless onChanged is given.
                    SingletonMonoBehaviour<GameManager>.Instance.RequestSaveData(() =>
                    {
                        SingletonMonoBehaviour<ApiManager>.Instance.RequestLanguageSelect(selLang.LanguageId, () =>
                        {
                            SingletonMonoBehaviour<GameManager>.Instance.SetOutGameFlg();
                            GameManager.DeleteAllSaveData();
                            loading.Hide();
                            if (onChanged != null)
                            {
                                onChanged();
                            }
                            else
                            {
                                GlobalSceneManager.ReloadLoginScene();
                            }

                        }, 
                        () => {
                            // A failed language request only hides the loading indicator, and the
                            // language stays unchanged.
                            loading.Hide();
                        });
                    },
                    () => {
                        // A failed save shows the generic network error and sends no language
                        // request.
                        loading.Hide();
                        GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("NETWORK_DEFAULT_ERROR"), "");
                    });
                },
                true
            );
        }

        public static void RegisterModalInterface(IModalInterface iface)
        {
            // Replaces any previously registered interface.
            modalInterface = iface;
        }
    }
}
