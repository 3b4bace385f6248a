/*
 * Drives a layered UI made of screens, windows, headers, footers and modals, each kept under its
 * own root transform and cached by name, or by order for modals, so later calls reuse the loaded
 * instance. ChangeScreen clears the window history and hides the screen layer's other entries,
 * while ChangeWindow dims the screen layer and records a back stack that OnBackWindow unwinds.
 * ShowModal stacks modals by ascending order and blocks raycasts on the main canvas. HideModal
 * brings back the highest remaining order and its overlay, or restores input when none is left.
 * All static members reach state through the singleton Instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityStandardAssets.ImageEffects;

namespace QuavoTo
{
    public class UIManager : SingletonMonoBehaviour<UIManager>, GlobalSceneManager.IModalInterface
    {

        [SerializeField] Transform m_HeaderObj;
        [SerializeField] Transform m_FooterObj;
        [SerializeField] Transform m_ScreenObj;
        [SerializeField] Transform m_windowObj;
        [SerializeField] public Transform m_ModalObj;
        [SerializeField] internal Transform m_CanvasObj;
        [SerializeField] internal Camera UICamera;

        //--------------------
        // members
        //--------------------
        private IDictionary<string, GNUIBase> m_screens = new Dictionary<string, GNUIBase>();
        /// <summary>
        /// Windows are cached by resource name; an instance stays in this map after it is hidden
        /// and is reused on the next ChangeWindow with that name.
        /// </summary>
        private IDictionary<string, GNUIBase> m_windows = new Dictionary<string, GNUIBase>();
        private IDictionary<string, GNUIBase> m_headers = new Dictionary<string, GNUIBase>();
        private IDictionary<string, GNUIBase> m_footers = new Dictionary<string, GNUIBase>();
        /// <summary>
        /// Keyed by each modal's Order, which ShowModal always sets to one above the current
        /// maximum, so keys stay unique and the largest key is the topmost modal.
        /// </summary>
        private IDictionary<int, GNUIBase> m_modals = new Dictionary<int, GNUIBase>();

        /// <summary>
        /// Back stack for windows; its top is the window currently shown, and ChangeScreen and
        /// CloseAllWindows empty it.
        /// </summary>
        private Stack<WindowInfo> m_windowHistory = new Stack<WindowInfo>();
        /// <summary>
        /// One back-stack entry: the window's resource name and the parameters it was opened with,
        /// so OnBackWindow can reopen it in the same state.
        /// </summary>
        public class WindowInfo
        {
            public string name;
            public IDictionary<string, object> param;
        }

        /// <summary>
        /// When set, Awake destroys everything under every layer root and empties all caches before
        /// Start loads the first screen.
        /// </summary>
        public bool clearInterfaces = false;

        /// <summary>
        /// Last name passed to ChangeScreen; OnBackWindow re-initialises this screen once the
        /// window stack is empty.
        /// </summary>
        private string m_activeScreenName;

        private void Awake()
        {
            if (SingletonMonoBehaviour<GameManager>.Instance == null) //In case the GooglePlay IAP calls iapautioinit AFTER the gamemanager awake function. which will reset your Purchaser!!!
            {
                SceneManager.LoadScene("GlobalScene");
            }

            if (clearInterfaces)
            {
                ClearAllItem();
            }
        }

        // Use this for initialization
        void Start()
        {

            // Init first screen
            ChangeScreen("Prefabs/Screens/IndividualScreen");
            GlobalSceneManager.RegisterModalInterface(this);

            DeviceUtil.ApplySafeArea(m_ModalObj);
            DeviceUtil.ApplySafeArea(m_HeaderObj);
            DeviceUtil.ApplySafeArea(m_windowObj);
            DeviceUtil.ApplySafeArea(m_ScreenObj);

            // The true argument includes CanvasScalers on inactive children. Portrait configs
            // match height (1) and others match width (0) against the configured reference
            // resolution.
            GetComponentsInChildren<CanvasScaler>(true).ForEach(cs =>
            {
                cs.referenceResolution = GameManager.Instance.individualConfig.defaultResolution;
                cs.matchWidthOrHeight = GameManager.Instance.individualConfig.isPortrait ? 1 : 0;
            });
        }

        /// <summary>
        /// Turns the UI camera, the modal layer's visibility and interactivity, and raycast
        /// blocking on the main canvas on or off together.
        /// </summary>
        public void Activate(bool value)
        {
            UICamera.enabled = value;
            EnableModal(value);
			m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = value;
        }

        /// <summary>
        /// Destroys the child objects of every layer root and empties the matching caches, so the
        /// next request for any name loads a fresh instance. The window history is not cleared
        /// here.
        /// </summary>
        public static void ClearAllItem()
        {
            Instance.m_ScreenObj.DestroyChildren();
            Instance.m_windowObj.DestroyChildren();
            Instance.m_ModalObj.DestroyChildren();
            Instance.m_HeaderObj.DestroyChildren();
            Instance.m_FooterObj.DestroyChildren();

            Instance.m_screens.Clear();
            Instance.m_windows.Clear();
            Instance.m_modals.Clear();
            Instance.m_headers.Clear();
            Instance.m_footers.Clear();
        }
        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Maps an overlay type onto the camera's Blur and ScreenOverlay effects; if either
        /// component is missing, neither effect is changed. GRAY and GRAY_BLUR use a multiply
        /// blend, and an unknown value behaves like NONE.
        /// </summary>
        public void SwitchUIState(GNUIBase.OVERLAY_TYPE type)
        {
            var so = UICamera.GetComponent<ScreenOverlay>();
            var blur = UICamera.GetComponent<Blur>();
            if ((blur == null) || (so == null)) return;
            switch (type)
            {
                case GNUIBase.OVERLAY_TYPE.NONE:
                    blur.enabled = false;
                    so.enabled = false;
                    break;
                case GNUIBase.OVERLAY_TYPE.GRAY:
                    blur.enabled = false;
                    so.enabled = true;
                    so.blendMode = ScreenOverlay.OverlayBlendMode.Multiply;
                    break;
                case GNUIBase.OVERLAY_TYPE.BLUR:
                    blur.enabled = true;
                    so.enabled = false;
                    break;
                case GNUIBase.OVERLAY_TYPE.GRAY_BLUR:
                    blur.enabled = true;
                    so.enabled = true;
                    so.blendMode = ScreenOverlay.OverlayBlendMode.Multiply;
                    break;
                default:
                    blur.enabled = false;
                    so.enabled = false;
                    break;
            }
        }
        /// <summary>
        /// Returns the first cached screen whose GameObject is active, or null. The result rests on
        /// dictionary enumeration order if more than one is active.
        /// </summary>
        public static GNUIBase GetActiveScreen()
        {
            foreach (var screen in Instance.m_screens)
            {
                if (screen.Value.gameObject.activeSelf)
                {
                    return screen.Value;
                }
            }
            return null;
        }

        public static GNUIBase GetActiveWindow()
        {
            foreach (var window in Instance.m_windows)
            {
                if (window.Value.gameObject.activeSelf)
                {
                    return window.Value;
                }
            }
            return null;
        }

        public static GNUIBase GetActiveFooter()
        {
            foreach (var footer in Instance.m_footers)
            {
                if (footer.Value.gameObject.activeSelf)
                {
                    return footer.Value;
                }
            }
            return null;
        }

        public static GNUIBase FindScreen(string name)
        {
            if (Instance.m_screens.ContainsKey(name))
                return Instance.m_screens[name];
            else
                return null;
        }

        public static GNUIBase FindWindow(string name)
        {
            if (Instance.m_windows.ContainsKey(name))
                return Instance.m_windows[name];
            else
                return null;
        }

        /// <summary>
        /// Hides the screen layer by alpha and interactivity only; the screens stay active and keep
        /// their state. ChangeWindow calls this with false, and CloseAllWindows calls it with true.
        /// </summary>
        public static void EnableScreen(bool enabled)
        {
            var cg = Instance.m_ScreenObj.GetComponent<CanvasGroup>();
            cg.alpha = (enabled) ? 1f : 0;
            cg.interactable = enabled;
        }

        public static void EnableModal(bool enabled)
        {
            var cg = Instance.m_ModalObj.GetComponent<CanvasGroup>();
            cg.alpha = (enabled) ? 1f : 0;
            cg.interactable = enabled;
        }

        /// <summary>
        /// Closes every window and clears the back stack first, so a screen change always starts
        /// with no window history. The screen is loaded under the screen root on first use, the
        /// target is initialised with param and callback, and every other active screen is hidden.
        /// </summary>
        public static void ChangeScreen(string name, IDictionary<string, object> param = null,
            System.Action<IDictionary<string, object>> callback = null)
        {


            EnableScreen(true);

            CloseAllWindows();

            // create screen if not exists
            if (!Instance.m_screens.ContainsKey(name))
            {
                Instance.m_screens.Add(name, GNUIManager.LoadUIBase(name, Instance.m_ScreenObj, null, false));
            }

            // change screen
            foreach (var screen in Instance.m_screens)
            {
                if (screen.Key == name)
                {
                    GNUIManager.InitialiseUI(screen.Value, param, callback);
                }
                else
                {
                    if (screen.Value.gameObject.activeSelf)
                    {
                        screen.Value.Hide();
                    }
                }
            }
            // Recorded after the switch so OnBackWindow can return to this screen.
            Instance.m_activeScreenName = name;
        }

        /// <summary>
        /// Windows sit above the screen layer, which is dimmed here; CloseAllWindows brings it
        /// back.
        /// </summary>
        public static void ChangeWindow(string name, IDictionary<string, object> param = null,
            System.Action<IDictionary<string, object>> callback = null)
        {
            EnableScreen(false);

            // create window if not exists
            if (!Instance.m_windows.ContainsKey(name))
            {
                Instance.m_windows.Add(name, GNUIManager.LoadUIBase(name, Instance.m_windowObj, null, false));
            }

            // change window
            foreach (var window in Instance.m_windows)
            {
                if (window.Key == name)
                {
                    // A push is skipped when the top entry already has this name, so repeated
                    // opens of one window do not stack. For example, with history [A, B],
                    // ChangeWindow(B) leaves it at [A, B], while ChangeWindow(C) gives [A, B, C].
                    if (Instance.m_windowHistory.Count == 0 || !string.Equals(Instance.m_windowHistory.Peek().name, name))
                    {
                        var w = new WindowInfo();
                        w.name = name;
                        w.param = param;
                        Instance.m_windowHistory.Push(w);
                    }

                    GNUIManager.InitialiseUI(window.Value, param, callback);
                }
                else
                {
                    if (window.Value.gameObject.activeSelf)
                    {
                        window.Value.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Loads a fresh modal instance under the modal root on every call; modals are not cached
        /// by name as screens and windows are. The loaded object must be a GNUIModal, or the cast
        /// throws.
        /// </summary>
        public static GNUIBase ShowModal(string name, IDictionary<string, object> param = null,
            System.Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true)
        {
            var modal = (GNUIModal)GNUIManager.LoadUIBase(name, Instance.m_ModalObj, null, false);
            modal.HideOtherModals = hideOtherModals;
            return ShowModal(modal, param, callback);
        }

        public static GNUIBase ShowModal<T>(string name, IDictionary<string, object> param = null,
            System.Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true) where T : GNUIBase
        {
            var modal = (GNUIModal)GNUIManager.LoadUIBase<T>(name, Instance.m_ModalObj, null, false);
            modal.HideOtherModals = hideOtherModals;
            return ShowModal(modal, param, callback);
        }

        /// <summary>
        /// Gives the modal the next order, optionally deactivates the existing modals, registers
        /// it, initialises it, applies its overlay and then blocks input to the main canvas.
        /// </summary>
        public static GNUIBase ShowModal(GNUIModal modal, IDictionary<string, object> param = null,
            System.Action<IDictionary<string, object>> callback = null)
        {
            var order = 0;
            foreach (var item in Instance.m_modals)
            {
                order = System.Math.Max(order, item.Value.Order);
            }

            // The new order is one above the highest present, or 1 when none are open. For
            // example, with orders 1 and 3 open, the new modal gets 4.
            modal.Order = (Instance.m_modals.Count > 0) ? order + 1 : 1;

            foreach (var item in Instance.m_modals)
            {
                // Existing modals are deactivated but stay registered, so HideModal can reactivate
                // them. This is skipped when the global override is FALSE.
                if (modal.HideOtherModals && GlobalSceneManager.overrideBackHidingModals != GlobalSceneManager.HidingModalsOverride.FALSE)
                {
                    item.Value.gameObject.SetActive(false);
                }
            }

            Instance.m_modals.Add(modal.Order, modal);

            GNUIManager.InitialiseUI(modal, param, callback);
            Instance.SwitchUIState(modal.OverlayType);

			// Raycast blocking on the main canvas stays off until HideModal removes the last
			// modal, or until Activate(true) turns it back on.
			Instance.m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = false;

            return modal;
        }

        /// <summary>
        /// Unregisters the modal with the given order; an unknown order does nothing. This method
        /// does not deactivate or destroy the modal's own object.
        /// </summary>
        public static void HideModal(int order)
        {
            // 1. check order of modal
            if (!Instance.m_modals.ContainsKey(order))
            {
                return;
            }

            // 2. remove modal from list
            Instance.m_modals.Remove(order);

            // 3. open all modal in same order
            if (Instance.m_modals.Count > 0)
            {
                // Finds the highest remaining order and reactivates and resumes that modal. For
                // example, removing 4 from {1, 3, 4} brings back modal 3 and applies its overlay
                // type.
                var maxOrder = 0;

                foreach (var item in Instance.m_modals)
                {
                    maxOrder = System.Math.Max(maxOrder, item.Value.Order);
                }

                foreach (var item in Instance.m_modals)
                {
                    var modal = (GNUIModal)item.Value;
                    if (modal.Order == maxOrder)
                    {
                        modal.gameObject.SetActive(true);
                        item.Value.Resume();
                    }
                }
                Instance.SwitchUIState(Instance.m_modals[maxOrder].OverlayType);
            }
            else
            {
				// No modals are left, so input returns to the main canvas and the overlay effects
				// are cleared.
				Instance.m_CanvasObj.GetComponent<CanvasGroup>().blocksRaycasts = true;
                Instance.SwitchUIState(GNUIBase.OVERLAY_TYPE.NONE);
            }
        }

        /// <summary>
        /// Calls Resume on every active cached window.
        /// </summary>
        public void ResumeActiveWindow()
        {
            foreach (var window in Instance.m_windows)
            {
                if (window.Value.gameObject.activeSelf)
                {
                    window.Value.Resume();
                }
            }
        }

        /// <summary>
        /// Restores the screen layer, empties the back stack and hides each active window. The
        /// windows stay cached for reuse.
        /// </summary>
        public static void CloseAllWindows()
        {
            EnableScreen(true);
            Instance.m_windowHistory.Clear();
            foreach (var window in Instance.m_windows)
            {
                if (window.Value.gameObject.activeSelf)
                {
                    window.Value.Hide();
                }
            }
        }

        /// <summary>
        /// Does nothing when the global override is FALSE. Otherwise it clears overlays, hides
        /// active modals immediately, destroys every child of the modal root and empties the
        /// registry.
        /// </summary>
        public static void CloseAllModals()
        {
            if (GlobalSceneManager.overrideBackHidingModals == GlobalSceneManager.HidingModalsOverride.FALSE) return;
            Instance.SwitchUIState(GNUIBase.OVERLAY_TYPE.NONE);
            foreach (var item in Instance.m_modals)
            {
                if (item.Value.gameObject.activeSelf)
                {
                    item.Value.HideImmediately();
                }
            }
            Instance.m_ModalObj.DestroyChildren();
            Instance.m_modals.Clear();
        }

        /// <summary>
        /// The top entry is the current window, so it is popped first. The previous entry is then
        /// popped too, because ChangeWindow pushes it again. For example, [A, B, C] becomes [A, B]
        /// with B shown. With only one entry left, the window layer closes and the last screen is
        /// re-initialised without its original param.
        /// </summary>
        public static void OnBackWindow()
        {
            if (Instance.m_windowHistory.Count == 0) return;
            Instance.m_windowHistory.Pop();

            if (Instance.m_windowHistory.Count > 0)
            {
                var win = Instance.m_windowHistory.Pop();
                // Reopens the window with its saved parameters but no callback.
                ChangeWindow(win.name, win.param);
            }
            else
            {
                CloseAllWindows();
                ChangeScreen(Instance.m_activeScreenName);
            }
        }

        /// <summary>
        /// Headers are cached by prefab name, so two different prefabs with the same name share the
        /// first instance loaded. Headers are initialised with no parameters, and other active
        /// headers are hidden.
        /// </summary>
        public static void ChangeHeader(GameObject pref)
        {
            string name = pref.name;

            if (!Instance.m_headers.ContainsKey(name))
            {
                Instance.m_headers.Add(name, GNUIManager.LoadUIBase(pref, Instance.m_HeaderObj, null, false));
            }

            foreach (var header in Instance.m_headers)
            {
                if (header.Key == name)
                {
                    GNUIManager.InitialiseUI(header.Value, null);
                }
                else
                {
                    if (header.Value.gameObject.activeSelf)
                    {
                        header.Value.Hide();
                    }
                }
            }
        }

        public static void HideHeaders()
        {
            foreach (var header in Instance.m_headers)
            {
                if (header.Value.gameObject.activeSelf)
                {
                    header.Value.Hide();
                }
            }
        }

        /// <summary>
        /// Works like ChangeHeader but under the footer root and footer cache.
        /// </summary>
        public static void ChangeFooter(GameObject pref)
        {
            string name = pref.name;

            if (!Instance.m_footers.ContainsKey(name))
            {
                Instance.m_footers.Add(name, GNUIManager.LoadUIBase(pref, Instance.m_FooterObj, null, false));
            }

            foreach (var footer in Instance.m_footers)
            {
                if (footer.Key == name)
                {
                    GNUIManager.InitialiseUI(footer.Value, null);
                }
                else
                {
                    if (footer.Value.gameObject.activeSelf)
                    {
                        footer.Value.Hide();
                    }
                }
            }
        }

        public static void HideFooters()
        {
            foreach (var footer in Instance.m_footers)
            {
                if (footer.Value.gameObject.activeSelf)
                {
                    footer.Value.Hide();
                }
            }
        }
        /// <summary>
        /// Packs the title, message and both callbacks into the parameter dictionary under the keys
        /// the message modal reads, then opens it as a ModalMessage.
        /// </summary>
        public void ShowMessageModal(string message, string title = "", System.Action cbOk = null, System.Action cbCancel = null, bool hideOtherModals = true)
        {
            var param = new Dictionary<string, object>();
            param.Add("title", title);
            param.Add("message", message);
            param.Add("cbOk", cbOk);
            param.Add("cbCancel", cbCancel);

            ShowModal<ModalMessage>(ModalName.MODAL_MESSAGE, param, null, hideOtherModals);
        }
        /// <summary>
        /// Always hides other modals. The optional validateFunc is passed through for the input
        /// modal to check the entered text.
        /// </summary>
        public static void ShowInputModal(string message, System.Action<string> cbOk = null, System.Func<string, bool> validateFunc = null,
            string placeholder = "", string defaultValue = "")
        {
            var param = new Dictionary<string, object>();
            param.Add("cbOk", cbOk);
            param.Add("message", message);
            param.Add("placeholder", placeholder);
            param.Add("defaultValue", defaultValue);
            param.Add("validateFunc", validateFunc);

            ShowModal<ModalInput>(ModalName.MODAL_INPUT, param, null, true);
        }
        //----------------------
        // extendable methods
        //----------------------
        public static void OpenCharacterPage(int characterId)
        {
            // Each page opener passes its id under a page-specific key and goes through
            // ChangeWindow, so the page joins the back stack.
            IDictionary<string, object> param = new Dictionary<string, object>
            {
                { "character_id", characterId }
            };
            ChangeWindow(WindowName.CHARACTER_PAGE, param);
        }

        public static void OpenEpisodePage(int episodeId)
        {
            IDictionary<string, object> param = new Dictionary<string, object>
            {
                { "episode_id", episodeId }
            };
            ChangeWindow(WindowName.EPISODE_PAGE, param);
        }

        public static void OpenDramaPage(int dramaId)
        {
            IDictionary<string, object> param = new Dictionary<string, object>
            {
                { "drama_id", dramaId }
            };
            // Opens the window named PRODUCT_PAGE with the id under the key "drama_id".
            ChangeWindow(WindowName.PRODUCT_PAGE, param);
        }



        public static void OpenNews()
        {
            ShowModal(ModalName.MODAL_NEWS, null, null);
        }

        public static void OpenNewsDetails()
        {
            ShowModal(ModalName.MODAL_NEWS, null, null);
        }

        /// <summary>
        /// Invokes the callback at once, if one is given; nothing is shown.
        /// </summary>
        public void ShowGiftTicketAnim(System.Action cb = null)
        {
            if (cb != null) cb.Invoke();
        }

        public void ShowGiftHeartAnim(System.Action cb = null)
        {
            IDictionary<string, object> param = new Dictionary<string, object>
            {
            };
            // The modal's callback data is ignored; it only forwards completion to cb.
            System.Action<IDictionary<string, object>> callback = data =>
            {
                if (cb != null) cb.Invoke();
            };
            ShowModal(ModalName.MODAL_HEART_PRIZE, param, callback);
        }

        public void ShowShop(IDictionary<string, object> param)
        {
            ShowModal<ModalShop>(ModalName.MODAL_SHOP, param, null, true);
        }
		
		#region GlobalSceneManager.IModalInterface implementation
		/// <summary>
		/// Explicit interface implementation that forwards to the non-generic name-based ShowModal,
		/// so GlobalSceneManager can open modals through the instance registered in Start.
		/// </summary>
		GNUIBase GlobalSceneManager.IModalInterface.ShowModal<T> (string name, IDictionary<string, object> param, System.Action<IDictionary<string, object>> callback, bool hideOtherModals)
		{
			return ShowModal(name, param, callback, hideOtherModals);
		}
		#endregion // GlobalSceneManager.IModalInterface implementation

        /// <summary>
        /// Opens the loading modal with an empty parameter set and returns it, so the caller can
        /// later close it by its Order.
        /// </summary>
        public GNUIBase ShowLoading(bool hideOtherModals=true)
        {
            IDictionary<string, object> param = new Dictionary<string, object>
            {
            };
            return ShowModal(ModalName.MODAL_LOADING, param, null, hideOtherModals);
        }
    }
}
