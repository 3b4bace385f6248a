/*
 * Four static tables map view keys to prefab Resources paths: modals, page windows, in-game and
 * minigame parts, and the parts of the version 1 engine. Three of the classes put a property in
 * front of each key. Each property indexes Map on every read, so a rewritten value shows up at
 * once. A key that is missing from Map makes its property throw KeyNotFoundException.
 * GAME_COMPONENT has no properties, and its callers index Map directly, as
 * MinigamesUIManager.Awake does with MINIGAMES_UI.
 */
using System.Collections.Generic;

namespace QuavoTo
{
    // The game's named views. Each Map holds Resources paths (PrefabManager.LoadPrefab adds "Prefabs/" in front unless
    // a path starts with Custom/ or Prefabs/); PrefabManager.ConfigurePrefabs rewrites values from Custom/resList, so
    // the named members read Map each time.

    public static class ModalName
    {
        /// <summary>
        /// Adding a modal takes an entry here and a property below that uses the exact same key
        /// string, or the property throws on first read. Keys need not match the prefab name:
        /// MODAL_GAME_SETTING points at InGameSettingsModal.
        /// </summary>
        public static Dictionary<string, string> Map = new Dictionary<string, string>
        {
            { "MODAL_AD", "Modals/ModalAd" },
            { "MODAL_CHAPTER_END", "Modals/ModalChapterEnd" },
            { "MODAL_CHAPTER_LIST", "Modals/ModalChapterList" },
            { "MODAL_CHAPTER_START", "Modals/ModalChapterStart" },
            { "MODAL_COMMAND_LIST", "Modals/ModalCommandList" },
            { "MODAL_DEBUG", "Modals/ModalDebug" },
            { "MODAL_DRAMA_RECOMMEND", "Modals/ModalDramaRecommend" },
            { "MODAL_EPISODE_SELECT", "Modals/ModalEpisodeSelect" },
            { "MODAL_EPISODE_SETTING", "Modals/ModalEpisodeSetting" },
            { "MODAL_GAME_COMMON_MENU", "Modals/ModalGameCommonMenu" },
            { "MODAL_GAME_END", "Modals/ModalGameEnd" },
            { "MODAL_GAME_SETTING", "Modals/InGameSettingsModal" },
            { "MODAL_HEART_PRIZE", "Modals/ModalHeartPrize" },
            { "MODAL_INPUT", "Modals/ModalInput" },
            { "MODAL_LANGUAGE", "Modals/ModalLanguage" },
            { "MODAL_LIST", "Modals/ModalList" },
            { "MODAL_LOADING", "Modals/ModalLoading" },
            { "MODAL_MESSAGE", "Modals/ModalMessage" },
            { "MODAL_NEWS", "Modals/ModalNews" },
            { "MODAL_NOT_ENOUGH_TICKET", "Modals/ModalNotEnoughTicket" },
            { "MODAL_PRODUCT_SETTING", "Modals/ModalProductSetting" },
            { "MODAL_REVIEW", "Modals/ModalReview" },
            { "MODAL_RUBY_PRIZE", "Modals/ModalRubyPrize" },
            { "MODAL_SCROLLED_TEXT", "Modals/ModalScrolledText" },
            { "MODAL_SETTING", "Modals/ModalSetting" },
            { "MODAL_SHOP", "Modals/ModalShop" },
            { "MODAL_SURVEY", "Modals/ModalSurvey" },
            { "MODAL_USER_SETTING", "Modals/ModalUserSetting" },
        };

        /// <summary>
        /// Worked case: by default MODAL_AD gives "Modals/ModalAd", which LoadPrefab loads as
        /// "Prefabs/Modals/ModalAd". If resList rewrites the entry to "Custom/Ad", the next read
        /// gives "Custom/Ad" and no prefix is added.
        /// </summary>
        public static string MODAL_AD => Map["MODAL_AD"];
        public static string MODAL_CHAPTER_END => Map["MODAL_CHAPTER_END"];
        public static string MODAL_CHAPTER_LIST => Map["MODAL_CHAPTER_LIST"];
        public static string MODAL_CHAPTER_START => Map["MODAL_CHAPTER_START"];
        public static string MODAL_COMMAND_LIST => Map["MODAL_COMMAND_LIST"];
        public static string MODAL_DEBUG => Map["MODAL_DEBUG"];
        public static string MODAL_DRAMA_RECOMMEND => Map["MODAL_DRAMA_RECOMMEND"];
        public static string MODAL_EPISODE_SELECT => Map["MODAL_EPISODE_SELECT"];
        public static string MODAL_EPISODE_SETTING => Map["MODAL_EPISODE_SETTING"];
        public static string MODAL_GAME_COMMON_MENU => Map["MODAL_GAME_COMMON_MENU"];
        public static string MODAL_GAME_END => Map["MODAL_GAME_END"];
        /// <summary>
        /// This key's path differs from the Modal… naming the other entries follow, so its prefab
        /// is found under the name InGameSettingsModal.
        /// </summary>
        public static string MODAL_GAME_SETTING => Map["MODAL_GAME_SETTING"];
        public static string MODAL_HEART_PRIZE => Map["MODAL_HEART_PRIZE"];
        public static string MODAL_INPUT => Map["MODAL_INPUT"];
        public static string MODAL_LANGUAGE => Map["MODAL_LANGUAGE"];
        public static string MODAL_LIST => Map["MODAL_LIST"];
        /// <summary>
        /// MinigamesUIManager.ShowLoading opens this modal with an empty parameter dictionary.
        /// </summary>
        public static string MODAL_LOADING => Map["MODAL_LOADING"];
        /// <summary>
        /// MinigamesUIManager.ShowMessageModal opens this modal with title, message, cbOk and
        /// cbCancel parameters.
        /// </summary>
        public static string MODAL_MESSAGE => Map["MODAL_MESSAGE"];
        public static string MODAL_NEWS => Map["MODAL_NEWS"];
        public static string MODAL_NOT_ENOUGH_TICKET => Map["MODAL_NOT_ENOUGH_TICKET"];
        public static string MODAL_PRODUCT_SETTING => Map["MODAL_PRODUCT_SETTING"];
        public static string MODAL_REVIEW => Map["MODAL_REVIEW"];
        public static string MODAL_RUBY_PRIZE => Map["MODAL_RUBY_PRIZE"];
        public static string MODAL_SCROLLED_TEXT => Map["MODAL_SCROLLED_TEXT"];
        public static string MODAL_SETTING => Map["MODAL_SETTING"];
        /// <summary>
        /// MinigamesUIManager.ShowShop opens this modal and passes the caller's parameters on
        /// unchanged.
        /// </summary>
        public static string MODAL_SHOP => Map["MODAL_SHOP"];
        public static string MODAL_SURVEY => Map["MODAL_SURVEY"];
        public static string MODAL_USER_SETTING => Map["MODAL_USER_SETTING"];
    }

    /// <summary>
    /// The page windows live under Windows/, a folder apart from the modals. They follow the same
    /// key-and-property pattern, so a rewritten path is seen on the next read.
    /// </summary>
    public static class WindowName
    {
        public static Dictionary<string, string> Map = new Dictionary<string, string>
        {
            { "CHARACTER_PAGE", "Windows/CharacterPageWindow" },
            { "EPISODE_PAGE", "Windows/EpisodePageWindow" },
            { "PRODUCT_PAGE", "Windows/ProductPageWindow" },
        };

        public static string CHARACTER_PAGE => Map["CHARACTER_PAGE"];
        public static string EPISODE_PAGE => Map["EPISODE_PAGE"];
        public static string PRODUCT_PAGE => Map["PRODUCT_PAGE"];
    }

    /// <summary>The parts GameUIManager and MinigamesUIManager build the in-game and minigame UI from.</summary>
    public static class GAME_COMPONENT
    {
        /// <summary>
        /// Callers index these entries by key and there are no accessor properties. A rewrite from
        /// resList reaches them the same way, and a wrong key throws at the call site.
        /// </summary>
        public static Dictionary<string, string> Map = new Dictionary<string, string>
        {
            { "GAME_UI", "Game/GameUI" },
            { "GAME_TEXT_UI", "Game/GameTextUI" },
            { "GAME_CHOICE_UI", "Game/ChoiceUI" },
            { "FADE_SCREEN_UI", "Game/FadeScreenUI" },
            { "LOADING_UI", "Game/LoadingUI" },
            { "MINIGAMES_UI", "Minigames/MinigamesUI" },
        };
    }

    /// <summary>
    /// These parts are spread over several folders: Individual/, Headers/, Items/ and Items/Shop/.
    /// IN_GAME_SETTINGS_DEBUG_UI sits under Modals/, yet it is listed here and not in ModalName.
    /// </summary>
    public static class ENGINE_V1_COMPONENT
    {
        /// <summary>
        /// The shop entries come in one pair per kind and currency. Header items show rubies and
        /// tickets. Plain and deal items sell rubies, tickets or, for deals, points. Exchange items
        /// turn into rubies, tickets or coins.
        /// </summary>
        public static Dictionary<string, string> Map = new Dictionary<string, string>
        {
            { "INDIVIDUAL_CNF_FILE", "Individual/config" },
            { "INDIVIDUAL_MAIN_MENU", "Individual/MainMenu" },
            { "IN_GAME_SETTINGS_DEBUG_UI", "Modals/InGameSettingsDebugUI" },
            { "SPLASH_SCREEN", "Individual/SplashScreen" },
            { "SHOP_HEADER", "Headers/ShopHeader" },
            { "SHOP_HEADER_RUBY_ITEM", "Items/HeaderRubyItem" },
            { "SHOP_HEADER_TICKET_ITEM", "Items/HeaderTicketItem" },
            { "SHOP_RUBY_ITEM", "Items/Shop/ShopRubyItem" },
            { "SHOP_TICKET_ITEM", "Items/Shop/ShopTicketItem" },
            { "SHOP_DEAL_RUBY_ITEM", "Items/Shop/ShopDealRubyItem" },
            { "SHOP_DEAL_TICKET_ITEM", "Items/Shop/ShopDealTicketItem" },
            { "SHOP_DEAL_POINT_ITEM", "Items/Shop/ShopDealPointItem" },
            { "SHOP_EXCHANGE_RUBY_ITEM", "Items/Shop/ShopExchangeRubyItem" },
            { "SHOP_EXCHANGE_TICKET_ITEM", "Items/Shop/ShopExchangeTicketItem" },
            { "SHOP_EXCHANGE_COIN_ITEM", "Items/Shop/ShopExchangeCoinItem" },
        };

        /// <summary>
        /// As in ModalName, each read goes back to Map, so these values can change after a resList
        /// rewrite.
        /// </summary>
        public static string INDIVIDUAL_CNF_FILE => Map["INDIVIDUAL_CNF_FILE"];
        public static string INDIVIDUAL_MAIN_MENU => Map["INDIVIDUAL_MAIN_MENU"];
        public static string IN_GAME_SETTINGS_DEBUG_UI => Map["IN_GAME_SETTINGS_DEBUG_UI"];
        public static string SPLASH_SCREEN => Map["SPLASH_SCREEN"];
        public static string SHOP_HEADER => Map["SHOP_HEADER"];
        public static string SHOP_HEADER_RUBY_ITEM => Map["SHOP_HEADER_RUBY_ITEM"];
        public static string SHOP_HEADER_TICKET_ITEM => Map["SHOP_HEADER_TICKET_ITEM"];
        public static string SHOP_RUBY_ITEM => Map["SHOP_RUBY_ITEM"];
        public static string SHOP_TICKET_ITEM => Map["SHOP_TICKET_ITEM"];
        public static string SHOP_DEAL_RUBY_ITEM => Map["SHOP_DEAL_RUBY_ITEM"];
        public static string SHOP_DEAL_TICKET_ITEM => Map["SHOP_DEAL_TICKET_ITEM"];
        public static string SHOP_DEAL_POINT_ITEM => Map["SHOP_DEAL_POINT_ITEM"];
        public static string SHOP_EXCHANGE_RUBY_ITEM => Map["SHOP_EXCHANGE_RUBY_ITEM"];
        public static string SHOP_EXCHANGE_TICKET_ITEM => Map["SHOP_EXCHANGE_TICKET_ITEM"];
        public static string SHOP_EXCHANGE_COIN_ITEM => Map["SHOP_EXCHANGE_COIN_ITEM"];
    }
}
