/*
 * Creates the global scene's manager components on an inactive GameObject and registers one
 * builder delegate per scene name in StandIn.Scenes, then gives the console input to
 * StandIn.RunConsole. Each builder makes a root with Canvas() and adds children with Node(); nodes
 * created inactive get all their components and children before SetActive(true). The global object
 * is activated only after its last manager is added.
 */
using System;
using System.Linq;
using System.Text;
using QuavoTo.Minigames;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// The start: what Unity's player and the game's scenes would do. It creates the global scene's managers, fills the
    /// scene table (LoginScene, MainScene, GameScene, MiniGamesScene) and hands over to the player; GlobalSceneManager
    /// then loads LoginScene as the game does. Settings come from the environment (README).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Start fills the scene table and creates the managers before the console loop is
            // entered.
            Start();
            StandIn.RunConsole(Console.In);
        }

        /// <summary>Creates the global scene and fills the scene table; the player's frames do the rest.</summary>
        public static void Start()
        {
            // Registers the code-page encodings so that Encoding.GetEncoding can return encodings
            // beyond the built-in Unicode ones; without it such a lookup throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Only the delegate is stored here; its body builds the scene's objects when it is
            // later invoked.
            StandIn.Scenes["LoginScene"] = () =>
            {
                var canvas = Canvas("LoginScene");
                Node("LoginScreen", canvas.transform).AddComponent<LoginScreen>();
            };
            StandIn.Scenes["MainScene"] = () =>
            {
                var ui = Canvas("MainScene").AddComponent<UIManager>();
                // These Find calls expect UIManager, added to an active object, to have created
                // the named children already; a missing one gives null and the next line throws.
                var canvasObj = ui.transform.Find("m_CanvasObj");
                foreach (var name in new[] { "m_ScreenObj", "m_windowObj", "m_HeaderObj", "m_FooterObj" })
                {
                    var t = ui.transform.Find(name);
                    // false keeps each child's local position, rotation and scale instead of its
                    // world placement.
                    t.SetParent(canvasObj, false);
                    t.gameObject.AddComponent<CanvasGroup>();
                }
                canvasObj.gameObject.AddComponent<CanvasGroup>();
                // m_ModalObj is not among the children moved under m_CanvasObj, so it gets its own
                // CanvasGroup.
                ui.m_ModalObj.gameObject.AddComponent<CanvasGroup>();
            };
            StandIn.Scenes["GameScene"] = () =>
            {
                var root = Canvas("GameScene");
                // The Cameras node starts inactive and is switched on once CameraManager and every
                // camera's RuleFader have been added.
                var cameras = Node("Cameras", root.transform, false);
                cameras.AddComponent<CameraManager>();
                // true is required: the cameras sit under the still-inactive node, and without it
                // none would be found.
                foreach (var camera in cameras.GetComponentsInChildren<Camera>(true))
                {
                    camera.orthographic = true;
                    camera.orthographicSize = 5;
                    // Progress of a new RuleFader starts at 1, so no transition runs until Fade is
                    // called.
                    camera.gameObject.AddComponent<RuleFader>();
                }
                cameras.SetActive(true);
                Node("Canvas", root.transform).AddComponent<CanvasManager>();
                root.AddComponent<GameUIManager>();
                root.AddComponent<CharacterModule>();
                root.AddComponent<SoundModule>();
                root.AddComponent<UIModule>();
                root.AddComponent<CommonModule>();
                root.AddComponent<SteamModule>();
            };
            StandIn.Scenes["MiniGamesScene"] = () =>
            {
                var root = Canvas("MiniGamesScene");
                root.AddComponent<MinigamesUIManager>();
                // Kept inactive until the icons, labels, audio source and reels below are
                // attached.
                var slot = Node("SlotMachine", root.transform, false);
                var machine = slot.AddComponent<SlotMachine>();
                // Array order follows the names; Resources.Load gives null for a missing texture,
                // which stays in the array.
                machine.iconsTextures = new[] { "icon_1_1", "icon_2_1", "icon_3_1", "icon_0_1", "icon_0_2" }
                    .Select(name => Resources.Load<Texture2D>(name)).ToArray();
                Node("txtGainedPoints", machine.vfxWin.transform).AddComponent<TMPro.TextMeshProUGUI>();
                Node("lblTapToPlay", slot.transform).AddComponent<TMPro.TextMeshProUGUI>();
                machine.vfxWin.gameObject.AddComponent<AudioSource>();
                // Creates reel0, reel1 and reel2, each with a SlotMachineSlider.
                for (int i = 0; i < 3; i++)
                {
                    Node("reel" + i, slot.transform).AddComponent<SlotMachineSlider>();
                }
                slot.SetActive(true);
            };

            var global = new GameObject("GlobalScene");
            // Inactive so that none of the managers wakes before all are added; SetActive(true)
            // below wakes them.
            global.SetActive(false);
            global.AddComponent<FileIOManager>();
            global.AddComponent<GameManager>();
            global.AddComponent<MasterDataManager>();
            global.AddComponent<UserDataManager>();
            global.AddComponent<PrefabManager>();
            global.AddComponent<NetworkManager>();
            global.AddComponent<ApiManager>();
            global.AddComponent<DownloadManager>();
            global.AddComponent<AudioManager>();
            global.AddComponent<SoundManager>();
            global.AddComponent<AdManager>();
            global.AddComponent<PurchaseManager>();
            global.AddComponent<NotificationManager>();
            global.AddComponent<LoginManager>();
            global.AddComponent<DebugManager>();
            global.AddComponent<GNUIManager>();
            global.AddComponent<SceneStateManager>();
            global.AddComponent<EditorInteractManager>();
            global.AddComponent<AppManager>();
            global.AddComponent<GlobalSceneManager>();
            global.SetActive(true);
        }

        /// <summary>
        /// An active root carrying a Canvas and a CanvasScaler.
        /// </summary>
        static GameObject Canvas(string name)
        {
            var root = new GameObject(name);
            root.AddComponent<Canvas>();
            root.AddComponent<CanvasScaler>();
            return root;
        }

        /// <summary>
        /// Sets the active flag before parenting, so a node meant to start inactive is already
        /// inactive when it joins an active parent.
        /// </summary>
        static GameObject Node(string name, Transform parent, bool active = true)
        {
            var node = new GameObject(name);
            node.SetActive(active);
            node.transform.SetParent(parent, false);
            return node;
        }
    }
}
