/*
 * Builds the minigame scene's UI and serves the global scene manager's modal calls while the scene
 * is loaded. Awake loads the MINIGAMES_UI prefab under this object, takes its CanvasGroup as the
 * button group and wires its back button. It then pushes the stored visibility and alpha onto that
 * group, so values set before Awake are kept. Start registers the manager with GlobalSceneManager
 * and seeds curPoints from the user's status. Every modal call goes through Show, which loads the
 * named prefab under m_ModalObj and initialises it with its parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// The minigame scene's UI: its buttons (shown, hidden or faded while the slot machine plays), the point total
    /// last shown to the player, and the scene's modals (messages and loading go here while it is loaded).
    /// </summary>
    public class MinigamesUIManager : SingletonMonoBehaviour<MinigamesUIManager>, GlobalSceneManager.IModalInterface
    {
        [SerializeField] Transform m_ModalObj;

        private CanvasGroup m_buttons;
        private bool m_visibleBtns = true;
        private float m_alpha = 1f;

        /// <summary>The point total the player last saw (gains are shown against it).</summary>
        public int curPoints { get; set; }

        public bool visibleBtns
        {
            get { return m_visibleBtns; }
            set
            {
                m_visibleBtns = value;
                if (m_buttons != null)
                {
                    // Turns the whole button group's object on or off, which is more than the fade
                    // that alpha gives.
                    m_buttons.gameObject.SetActive(value);
                }
            }
        }

        public float alpha
        {
            get { return m_alpha; }
            set
            {
                m_alpha = Mathf.Clamp01(value);
                if (m_buttons != null)
                {
                    m_buttons.alpha = m_alpha;
                    // Buttons take taps only at full opacity: 0.5 draws them half transparent and
                    // ignores clicks, and 1.7 clamps to 1 and makes them clickable.
                    m_buttons.interactable = m_alpha >= 1f;
                }
            }
        }

        void Awake()
        {
            GameObject ui = PrefabManager.LoadPrefab(GAME_COMPONENT.Map["MINIGAMES_UI"], transform);
            if (ui != null)
            {
                m_buttons = ui.GetComponent<CanvasGroup>();
                // Without a BtnBack button in the prefab, no listener is added and Back is
                // reachable only from code.
                Button back = ui.transform.Child<Button>("BtnBack", true);
                if (back != null)
                {
                    back.onClick.AddListener(Back);
                }
            }
            // Both properties stay at their stored values when the prefab has no CanvasGroup,
            // because each setter only stores its value while m_buttons is null.
            visibleBtns = m_visibleBtns;
            alpha = m_alpha;
        }

        void Start()
        {
            GlobalSceneManager.RegisterModalInterface(this);
            UserDataManager user = SingletonMonoBehaviour<UserDataManager>.Instance;
            if (user != null && user.UserStatus != null)
            {
                // curPoints stays 0 when there is no user manager or no status yet.
                curPoints = user.UserStatus.Point;
            }
        }

        /// <summary>Leaves the minigames for the home screen.</summary>
        public void Back()
        {
            GlobalSceneManager.LoadMainScene();
        }

        public void ShowMessageModal(string message, string title = "", Action cbOk = null, Action cbCancel = null, bool hideOtherModals = true)
        {
            // ModalMessage reads these four keys; null callbacks go in as null values.
            var param = new Dictionary<string, object>
            {
                { "title", title },
                { "message", message },
                { "cbOk", cbOk },
                { "cbCancel", cbCancel },
            };
            Show<ModalMessage>(ModalName.MODAL_MESSAGE, param, null);
        }

        public void ShowShop(IDictionary<string, object> param)
        {
            Show<ModalShop>(ModalName.MODAL_SHOP, param, null);
        }

        public GNUIBase ShowLoading(bool hideOtherModals = true)
        {
            return Show<ModalLoading>(ModalName.MODAL_LOADING, new Dictionary<string, object>(), null);
        }

        public GNUIBase ShowModal<T>(string name, IDictionary<string, object> param = null,
            Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true) where T : GNUIBase
        {
            return Show<T>(name, param, callback);
        }

        private GNUIBase Show<T>(string name, IDictionary<string, object> param, Action<IDictionary<string, object>> callback)
            where T : GNUIBase
        {
            // A null result skips initialisation and is returned as it is, so callers of
            // ShowLoading and ShowModal must allow for null.
            GNUIBase ui = GNUIManager.LoadUIBase<T>(name, m_ModalObj, null, false);
            if (ui != null)
            {
                GNUIManager.InitialiseUI(ui, param, callback);
            }
            return ui;
        }
    }
}
