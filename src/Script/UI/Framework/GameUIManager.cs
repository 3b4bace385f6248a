/*
 * Builds and tears down the in-game UI under two roots: the game components (HUD, text box, choice
 * list, fade and loading screens, and a debug label) under m_ComponentObj, and the modals under
 * m_ModalObj. Until Load has run, the text and choice calls do nothing, because their component
 * references are null. Each frame, a press that passes CanTap saves the game and advances the
 * story, and a picked choice runs its ChoiceCommand and then saves. Modals shown here are stacked
 * by Order in m_modals, and a modal's Hide calls back into HideModal, which brings back the
 * topmost one left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavoTo.V1;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// The in-game UI manager (GameScene): loads the game components (HUD, text box, choices, fade and loading screens),
    /// shows and tracks the in-game modals, turns a tap on the game screen into GameManager.Next() and a picked choice
    /// into its ChoiceCommand.
    /// </summary>
    public class GameUIManager : SingletonMonoBehaviour<GameUIManager>, GlobalSceneManager.IModalInterface
    {
        /// <summary>
        /// Parent of every game component; ClearComponents destroys all of its children, so
        /// anything else placed here goes with them.
        /// </summary>
        [SerializeField] Transform m_ComponentObj;
        /// <summary>
        /// Parent of the modals; CloseAllModals destroys all of its children, and Activate switches
        /// both roots on and off.
        /// </summary>
        [SerializeField] Transform m_ModalObj;

        /// <summary>
        /// ResetEvents runs in Awake and on every Load and Clear, and it drops listeners added at
        /// runtime, so outside listeners must be added again after each load.
        /// </summary>
        public UnityEvent OnDramaAccelerate = new UnityEvent();
        public UnityEvent OnDramaAccelerateStops = new UnityEvent();

        public GameTextUI GameText { get; private set; }
        public FadeScreenUI FadeScreen { get; private set; }
        public LoadingUI Loading { get; private set; }
        /// <summary>
        /// While active, it shows the active thread's command id every frame; it is created on each
        /// load and shown only if DebugManager.ShowDebugInfo is set.
        /// </summary>
        public Text InGameDebugUI { get; private set; }

        public Transform ModalWrap
        {
            get { return m_ModalObj; }
        }

        /// <summary>
        /// Null after LoadComponentsEditor, which loads no HUD; UpdateVisibility skips it then.
        /// </summary>
        private GameUI m_gameUI;
        private Transform m_choiceUI;
        /// <summary>
        /// A hidden button that each choice clones; CloseQuestion destroys the clones but keeps
        /// this one.
        /// </summary>
        private Button m_choiceTemplate;
        /// <summary>
        /// Modals shown here, each given an Order above every other, so the highest Order is the
        /// one on top.
        /// </summary>
        private readonly List<GNUIModal> m_modals = new List<GNUIModal>();
        /// <summary>
        /// Cleared by Activate(false), which blocks taps and hides both roots.
        /// </summary>
        private bool m_active = true;
        /// <summary>
        /// Follows the accelerate events only; while it is set, a tap first calls AutoStop.
        /// </summary>
        private bool m_accelerating;
        private bool m_paused;
        private bool m_textBoxHidden;
        private bool m_uiHidden;

        /// <summary>The story is paused by a tap on the text box: the text box is hidden until the next tap.</summary>
        public bool Paused
        {
            get { return m_paused; }
            // Each setter applies the visibility at once, while Clear resets the fields directly,
            // with no components left to update.
            set { m_paused = value; UpdateVisibility(); }
        }

        public bool TextBoxHidden
        {
            get { return m_textBoxHidden; }
            set { m_textBoxHidden = value; UpdateVisibility(); }
        }

        public bool UIHidden
        {
            get { return m_uiHidden; }
            set { m_uiHidden = value; UpdateVisibility(); }
        }

        void Awake()
        {
            ResetEvents();
        }

        void Start()
        {
            // Registers only if Activate(false) did not run before Start; Activate(true) registers
            // again later.
            if (m_active)
            {
                GlobalSceneManager.RegisterModalInterface(this);
            }
        }

        void Update()
        {
            if (InGameDebugUI != null && InGameDebugUI.gameObject.activeSelf && GameManager.Instance.ActiveThread != null)
            {
                InGameDebugUI.text = "Command " + GameManager.Instance.ActiveThread.CommandId;
            }
            // The press is not filtered by what it lands on, so the conditions in CanTap are the
            // only gate.
            if (Input.GetMouseButtonDown(0) && CanTap())
            {
                OnTap();
            }
        }

        private void ResetEvents()
        {
            // RemoveAllListeners clears only listeners added in code; the two re-added below keep
            // m_accelerating in step with the events.
            OnDramaAccelerate.RemoveAllListeners();
            OnDramaAccelerateStops.RemoveAllListeners();
            m_accelerating = false;
            OnDramaAccelerate.AddListener(() => m_accelerating = true);
            OnDramaAccelerateStops.AddListener(() => m_accelerating = false);
        }

        //--------------------
        // components
        //--------------------

        public void Activate(bool value)
        {
            m_active = value;
            m_ComponentObj.gameObject.SetActive(value);
            m_ModalObj.gameObject.SetActive(value);
            if (value)
            {
                GlobalSceneManager.RegisterModalInterface(this);
            }
        }

        public void LoadComponents()
        {
            Load(true);
        }

        /// <summary>The story editor's preview: the same parts without the HUD.</summary>
        public void LoadComponentsEditor()
        {
            Load(false);
        }

        private void Load(bool withHud)
        {
            // Clearing first means a second Load replaces the components instead of adding
            // duplicates; it also resets the accelerate events.
            ClearComponents();
            if (withHud)
            {
                // The "as" casts give null when the loaded UI is of another type, and the null
                // checks elsewhere then skip that part.
                m_gameUI = GNUIManager.LoadUIBase(GAME_COMPONENT.Map["GAME_UI"], m_ComponentObj) as GameUI;
            }
            GameText = GNUIManager.LoadUIBase(GAME_COMPONENT.Map["GAME_TEXT_UI"], m_ComponentObj) as GameTextUI;

            // The choice list is a plain prefab, not a GNUIBase, so it gets no Initialize or Open;
            // its child "Choice" is the template.
            GameObject choice = PrefabManager.LoadPrefab(GAME_COMPONENT.Map["GAME_CHOICE_UI"], m_ComponentObj);
            if (choice != null)
            {
                m_choiceUI = choice.transform;
                m_choiceTemplate = m_choiceUI.Child<Button>("Choice");
                m_choiceTemplate.gameObject.SetActive(false);
                // Both stay inactive: the template only serves as a clone source, and the list
                // stays closed until OpenQuestion.
                choice.SetActive(false);
            }

            FadeScreen = GNUIManager.LoadUIBase(GAME_COMPONENT.Map["FADE_SCREEN_UI"], m_ComponentObj) as FadeScreenUI;
            Loading = GNUIManager.LoadUIBase(GAME_COMPONENT.Map["LOADING_UI"], m_ComponentObj) as LoadingUI;

            InGameDebugUI = m_ComponentObj.AddChildGameObjectComponent<Text>("InGameDebugUI");
            InGameDebugUI.gameObject.SetActive(SingletonMonoBehaviour<DebugManager>.Instance.ShowDebugInfo);
            // ClearComponents keeps the pause and hidden flags, so flags set before a reload still
            // apply to the new components.
            UpdateVisibility();
        }

        /// <summary>Removes every game component and modal and resets the UI state.</summary>
        public void Clear()
        {
            CloseAllModals();
            ClearComponents();
            // The fields are set directly because the components were just destroyed and there is
            // nothing to show or hide.
            m_paused = false;
            m_textBoxHidden = false;
            m_uiHidden = false;
        }

        private void ClearComponents()
        {
            ResetEvents();
            m_ComponentObj.DestroyChildren();
            m_gameUI = null;
            GameText = null;
            FadeScreen = null;
            Loading = null;
            InGameDebugUI = null;
            m_choiceUI = null;
            m_choiceTemplate = null;
        }

        private void UpdateVisibility()
        {
            if (m_gameUI != null)
            {
                m_gameUI.visible = !m_uiHidden;
            }
            if (GameText != null)
            {
                // The text box shows only when none of the three flags is set, while the HUD
                // follows UIHidden alone; with Paused true and the others false, the HUD stays and
                // the text box hides.
                GameText.gameObject.SetActive(!m_uiHidden && !m_textBoxHidden && !m_paused);
            }
        }

        //--------------------
        // text
        //--------------------

        public void ChangeText(string text, bool animated)
        {
            if (GameText != null)
            {
                GameText.SetContext(text, animated);
            }
        }

        public void ChangeSpeakerText(string speaker)
        {
            if (GameText != null)
            {
                GameText.SetSpeakerName(speaker);
            }
        }

        public void RestartTextAnimation()
        {
            if (GameText != null)
            {
                GameText.RestartAnimation();
            }
        }

        //--------------------
        // tap and choices
        //--------------------

        private bool IsChoiceOpen
        {
            // The list counts as open when its own object is active, whether or not it holds any
            // buttons.
            get { return m_choiceUI != null && m_choiceUI.gameObject.activeSelf; }
        }

        private bool CanTap()
        {
            if (!m_active || !SingletonMonoBehaviour<GameManager>.IsInstantiated())
            {
                return false;
            }
            GameManager game = SingletonMonoBehaviour<GameManager>.Instance;
            // No tap goes through outside a game, without a running thread, or while choices are
            // shown.
            if (!game.IsInGame || game.ActiveThread == null || IsChoiceOpen)
            {
                return false;
            }
            if (Loading != null && Loading.gameObject.activeSelf)
            {
                return false;
            }
            // Only an active modal blocks taps; modals hidden under a newer one are inactive, but
            // the top one is active and blocks.
            foreach (GNUIModal modal in m_modals)
            {
                if (modal != null && modal.gameObject.activeSelf)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>A tap on the game screen: stops auto play, saves the place and goes on.</summary>
        private void OnTap()
        {
            GameManager game = SingletonMonoBehaviour<GameManager>.Instance;
            if (m_accelerating)
            {
                game.AutoStop();
            }
            // Saving before Next stores the place the player tapped at, before the story moves on.
            SaveGame();
            game.Next();
        }

        private static void SaveGame()
        {
            GameManager game = SingletonMonoBehaviour<GameManager>.Instance;
            // The save is skipped in editor mode, and when there is no thread, no loaded save or
            // no manifest.
            if (EditorInteractManager.IsInEditorMode() || game.ActiveThread == null || game.LoadedSaveData == null
                || game.Engine == null || game.Engine.Manifest == null)
            {
                return;
            }
            game.SaveGame();
        }

        /// <summary>Shows one button per choice whose condition (@if) holds; picking one runs that ChoiceCommand.</summary>
        public void OpenQuestion(ChoiceStartCommand question)
        {
            // Without a choice prefab, the question is ignored.
            if (m_choiceUI == null)
            {
                return;
            }
            // Removes any buttons left from an earlier question before new ones are built.
            CloseQuestion();
            // Conditions are checked against the loaded save's variables; with no save, every
            // choice that has a condition is left out.
            Expressions variables = GameManager.Instance.LoadedSaveData != null ? GameManager.Instance.LoadedSaveData.Data : null;
            int n = 0;
            foreach (ChoiceCommand choice in question.choices)
            {
                // An empty Key means the choice has no condition. For example, with three choices
                // where only the second has a Key that Compare rejects, the buttons "Choice1" and
                // "Choice2" are built for the first and third.
                if (!string.IsNullOrEmpty(choice.Key) && (variables == null || !variables.Compare(choice.Key)))
                {
                    continue;
                }
                Button button = Instantiate(m_choiceTemplate, m_choiceUI);
                button.name = "Choice" + (++n);
                Text label = button.GetComponentInChildren<Text>(true);
                if (label != null)
                {
                    label.text = GameManager.ReplacePlayerName(choice.Text);
                }
                ChoiceCommand picked = choice;
                button.onClick.AddListener(() => Choose(picked));
                button.gameObject.SetActive(true);
            }
            // If every choice is filtered out, the list still opens, empty, and taps stay blocked
            // while it is open.
            m_choiceUI.gameObject.SetActive(true);
        }

        private void Choose(ChoiceCommand choice)
        {
            // Closing first removes every choice button, including the one clicked, before the
            // choice runs.
            CloseQuestion();
            SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsChoiced = true;
            choice.Execute(GameManager.Instance.Engine);
            // Saving after Execute stores the state after the jump into the picked block.
            SaveGame();
        }

        private void CloseQuestion()
        {
            // The loop runs backwards because children are removed as it goes. SetParent(null)
            // detaches each child at once, since Destroy waits until the end of the frame and the
            // list is rebuilt straight away.
            for (int i = m_choiceUI.childCount - 1; i >= 0; i--)
            {
                Transform child = m_choiceUI.GetChild(i);
                if (child != m_choiceTemplate.transform)
                {
                    child.SetParent(null, false);
                    Destroy(child.gameObject);
                }
            }
            m_choiceUI.gameObject.SetActive(false);
        }

        //--------------------
        // story log and inputs
        //--------------------

        public void ShowStoryLog()
        {
            string log = GameManager.Instance.GetHistoryLog();
            ModalScrolledText.Show(log ?? "");
        }

        /// <summary>
        /// Asks for the player's nickname until a valid one is saved or the input is cancelled: a bad one
        /// (StringUtil.NickNameValidate) gets the game's message and the question again.
        /// </summary>
        public static IEnumerator OpenInputNickName(bool cancellable = true)
        {
            // The longest nickname allowed, 10 when the master data has no "max_name_size".
            int maxSize = SingletonMonoBehaviour<MasterDataManager>.Instance.GetIntConstant("max_name_size", 10);
            while (true)
            {
                bool done = false;
                string entered = null;
                string current = GameManager.Instance.PlayerName;
                if (string.IsNullOrEmpty(current))
                {
                    // The input starts from the current name, or the default name when there is
                    // none.
                    current = SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.DefaultName ?? "";
                }
                var param = new Dictionary<string, object>
                {
                    { "title", "" },
                    { "message", SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("SETTING_NAME") },
                    { "defaultValue", current },
                    { "cbOk", (Action<string>)(name => entered = name) },
                    { "allowHide", cancellable },
                };
                // The ShowModal callback fires when the modal hides, and entered stays null unless
                // cbOk ran first.
                ShowModal<ModalInput>(ModalName.MODAL_INPUT, param, _ => done = true, true);
                while (!done)
                {
                    // Waits one frame at a time, so the caller has to run this as a coroutine.
                    yield return null;
                }
                if (entered == null)
                {
                    // A close without OK ends the loop without saving anything.
                    yield break;
                }
                if (StringUtil.NickNameValidate(entered, maxSize))
                {
                    SingletonMonoBehaviour<UserDataManager>.Instance.SetCharacterName(entered);
                    yield break;
                }
                string message = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("INVALID_NICKNAME");
                // The message may hold {0} for the limit; with the default, "up to {0}" becomes
                // "up to 10".
                if (message.Contains("{0}"))
                {
                    message = string.Format(message, maxSize);
                }
                bool closed = false;
                // Waits for the message to close, then the loop asks again.
                Instance.ShowMessageModal(message, "", () => closed = true);
                while (!closed)
                {
                    yield return null;
                }
            }
        }

        /// <summary>Asks for a command id and resumes the story there.</summary>
        public static IEnumerator OpenInputJumpCommand()
        {
            bool done = false;
            // The input starts at the current command, or 1 when no thread runs.
            int current = GameManager.Instance.ActiveThread != null ? GameManager.Instance.ActiveThread.CommandId : 1;
            var param = new Dictionary<string, object>
            {
                { "title", "JUMP TO" },
                { "message", "Command ID" },
                { "defaultValue", current.ToString() },
                { "validateFunc", (Func<string, bool>)(text => int.TryParse(text, out int id) && id > 0) },
                { "cbOk", (Action<string>)(text => GameManager.Instance.ResumeGame(int.Parse(text))) },
            };
            ShowModal<ModalInput>(ModalName.MODAL_INPUT, param, _ => done = true, true);
            while (!done)
            {
                yield return null;
            }
        }

        //--------------------
        // modals
        //--------------------

        public static GNUIBase ShowModal(string name, IDictionary<string, object> param = null,
            Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true)
        {
            var modal = GNUIManager.LoadUIBase(name, Instance.m_ModalObj, null, false) as GNUIModal;
            // A view that is not a GNUIModal gives null and is not shown.
            if (modal == null)
            {
                return null;
            }
            modal.HideOtherModals = hideOtherModals;
            return ShowModal(modal, param, callback);
        }

        public static GNUIBase ShowModal<T>(string name, IDictionary<string, object> param = null,
            Action<IDictionary<string, object>> callback = null, bool hideOtherModals = true) where T : GNUIBase
        {
            var modal = GNUIManager.LoadUIBase<T>(name, Instance.m_ModalObj, null, false) as GNUIModal;
            if (modal == null)
            {
                return null;
            }
            modal.HideOtherModals = hideOtherModals;
            return ShowModal(modal, param, callback);
        }

        /// <summary>Shows a modal above the others (hiding them if it asks so) and keeps it until it hides.</summary>
        public static GNUIBase ShowModal(GNUIModal modal, IDictionary<string, object> param = null,
            Action<IDictionary<string, object>> callback = null)
        {
            GameUIManager self = Instance;
            int order = 0;
            foreach (GNUIModal m in self.m_modals)
            {
                // The new modal goes one above the highest: with Orders 1 and 2 present, it gets
                // 3. The others are hidden unless the override is FALSE.
                order = Math.Max(order, m.Order);
                if (modal.HideOtherModals && GlobalSceneManager.overrideBackHidingModals != GlobalSceneManager.HidingModalsOverride.FALSE)
                {
                    m.gameObject.SetActive(false);
                }
            }
            modal.Order = order + 1;
            // This flag sends the modal's Hide back to HideModal here rather than to UIManager.
            modal.HeldByGameUI = true;
            self.m_modals.Add(modal);
            // InitialiseUI runs Initialize, Open and Init; Open activates the modal.
            GNUIManager.InitialiseUI(modal, param, callback);
            return modal;
        }

        /// <summary>Forgets a modal that hid itself and brings back the topmost one left.</summary>
        internal void HideModal(GNUIModal modal)
        {
            // A modal not held here, or an empty list after removal, leaves everything as it is.
            if (!m_modals.Remove(modal) || m_modals.Count == 0)
            {
                return;
            }
            // With Orders 1 and 2 left, the modal with 2 is activated again and gets Resume. The
            // loop walks a copy, so the list can change during Resume.
            int top = 0;
            foreach (GNUIModal m in m_modals)
            {
                top = Math.Max(top, m.Order);
            }
            foreach (GNUIModal m in m_modals.ToArray())
            {
                if (m != null && m.Order == top)
                {
                    m.gameObject.SetActive(true);
                    m.Resume();
                }
            }
        }

        public static void CloseAllModals()
        {
            GameUIManager self = Instance;
            foreach (GNUIModal m in self.m_modals.ToArray())
            {
                if (m != null)
                {
                    // HideImmediately fires no callbacks, so the Initialize callbacks of these
                    // modals never run.
                    m.HideImmediately();
                }
            }
            self.m_modals.Clear();
            self.m_ModalObj.DestroyChildren();
        }

        public static bool IsModalActivated(Type type)
        {
            foreach (GNUIModal m in Instance.m_modals)
            {
                // Only active modals count, so one hidden under a newer modal reports false.
                if (m != null && type.IsInstanceOfType(m) && m.gameObject.activeSelf)
                {
                    return true;
                }
            }
            return false;
        }

        //--------------------
        // GlobalSceneManager.IModalInterface
        //--------------------

        public void ShowMessageModal(string message, string title = "", Action cbOk = null, Action cbCancel = null, bool hideOtherModals = true)
        {
            // cbOk and cbCancel go to ModalMessage through its parameters; no hide callback is
            // given.
            var param = new Dictionary<string, object>
            {
                { "title", title },
                { "message", message },
                { "cbOk", cbOk },
                { "cbCancel", cbCancel },
            };
            ShowModal<ModalMessage>(ModalName.MODAL_MESSAGE, param, null, hideOtherModals);
        }

        public void ShowShop(IDictionary<string, object> param)
        {
            ShowModal<ModalShop>(ModalName.MODAL_SHOP, param, null, true);
        }

        public GNUIBase ShowLoading(bool hideOtherModals = true)
        {
            // Goes through the non-generic overload with an empty parameter set.
            return ShowModal(ModalName.MODAL_LOADING, new Dictionary<string, object>(), null, hideOtherModals);
        }

        GNUIBase GlobalSceneManager.IModalInterface.ShowModal<T>(string name, IDictionary<string, object> param,
            Action<IDictionary<string, object>> callback, bool hideOtherModals)
        {
            // The interface call forwards to the static overload, so both ways show the modal the
            // same way.
            return ShowModal<T>(name, param, callback, hideOtherModals);
        }
    }
}
