/*
 * Keeps the player's state in one singleton component and links it to disk, server responses and
 * the UI. On Awake it loads three files under the persistent "usr" folder: binary status, JSON
 * local data and binary analytics. It then loads the language master and reschedules a weekly
 * reminder. The Response* methods parse MessagePack replies into fields or structs. The Announce*
 * methods later turn the stored bonuses into modals and clear them. A coroutine counts down to the
 * next ticket refill, schedules a local notification and asks the server for the refill when time
 * runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Facebook.Unity;
using MsgPack;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo {
    public class UserDataManager : SingletonMonoBehaviour<UserDataManager> {
        private const string USER_STATUS_DATA_KEY = "user_status";
        private const string USER_LOCAL_DATA_KEY = "user_local";
        private const string USER_ANALYTICS_DATA_KEY = "analytics";
        private const string USER_DATA_DIRECTORY = "usr";

        private IDictionary<int, int> localProducts { get; set; }

        /// <summary>
        /// Created lazily, so callers never see null. The key is a product ID and the value is the
        /// count that GetLocalProductNum returns.
        /// </summary>
        public IDictionary<int, int> LocalProducts {
            get { return localProducts ?? (localProducts = new Dictionary<int, int>()); }
            set { localProducts = value; }
        }

        bool isAnalyticsSyncing;
        public bool IsAnalyticsSyncing {
            get { return isAnalyticsSyncing; }
            set { isAnalyticsSyncing = value; }
        }

        private AnalyticsData analytics { get; set; }

        public AnalyticsData Analytics {
            get { return analytics ?? (analytics = new AnalyticsData()); }
            set { analytics = value; }
        }

        List<AdData> adDataList = null;

        /// <summary>
        /// Has no setter, so the list object stays the same and only its contents are replaced by
        /// ResponseAdURL.
        /// </summary>
        public List<AdData> AdDataList {
          get{
            return adDataList ?? (adDataList = new List<AdData> ()); }
        }

        private UserMinigameStatus miniGameStatus { get; set; }

        public UserMinigameStatus MiniGameStatus {
            get { return miniGameStatus ?? (miniGameStatus = new UserMinigameStatus()); }
            set { miniGameStatus = value; }
        }

        /// <summary>
        /// Filled by ResponseEpisodeSchedule. Because it is a struct, UserStoryStatus hands out a
        /// copy, and changes made to that copy do not reach the manager.
        /// </summary>
        public struct StoryStatus {
            public int ruby;
            public int day;
            public bool available;
            public int nextTimestamp;
        }

        StoryStatus storyStatus;

        public StoryStatus UserStoryStatus {
            get { return storyStatus;  }
        }

        /// <summary>
        /// These defaults are restored on every ResponseVideoBonus call before the reply is read.
        /// </summary>
        int videoBonus = 0;
        string videoAdNetwork = "unityads";

        public int VideoBonus {
            get { return videoBonus; }
        }

        public string VideoAdNetwork {
            get { return videoAdNetwork;  }
        }

        /// <summary>
        /// A null value means the last invite reply was missing or had no recognised key;
        /// ExistInviteData tests exactly this.
        /// </summary>
        InviteData inviteData = null;

        public InviteData InviteData {
            get { return inviteData;  }
        }

        public bool ExistInviteData {
            get { return inviteData != null;  }
        }

        public string AnalyticsDataPath {
            get {
                return FileUtil.CombinePath(
                    FileIOManager.PersistentDataPath, USER_DATA_DIRECTORY, USER_ANALYTICS_DATA_KEY);
            }
        }

        UserLocalData userLocal { get; set; }

        public UserLocalData UserLocal {
            get { return userLocal ?? (userLocal = new UserLocalData()); }
            set { userLocal = value; }
        }

        public static string UserDataRootPath {
            get {
                return FileUtil.CombinePath(
                    FileIOManager.PersistentDataPath, USER_DATA_DIRECTORY
                );
            }
        }

        /// <summary>
        /// Unlike the other path getters, this one creates the "usr" directory when it is missing,
        /// so File.WriteAllText in SaveUserLocalData can succeed on first run.
        /// </summary>
        public static string UserLocalDataPath {
            get {
                string path = FileUtil.CombinePath(
                    FileIOManager.PersistentDataPath, USER_DATA_DIRECTORY, USER_LOCAL_DATA_KEY
                );

                string dirPath = Path.GetDirectoryName(path);
                if (!Directory.Exists(dirPath)) {
                    Directory.CreateDirectory(dirPath);
                }

                return path;
            }
        }

        UserStatusData userStatus { get; set; }

        public UserStatusData UserStatus {
            get { return userStatus ?? (userStatus = new UserStatusData()); }
            set { userStatus = value; }
        }

        public static string UserStatusDataPath {
            get {
                return FileUtil.CombinePath(
                    FileIOManager.PersistentDataPath, USER_DATA_DIRECTORY, USER_STATUS_DATA_KEY
                );
            }
        }

        /// <summary>
        /// Order matters here. The status must load before LoadI18nMaster reads
        /// UserStatus.LanguageId, and the I18N keys must be loaded before the reminder text is
        /// looked up.
        /// </summary>
        public void Awake() {
            // A second instance removes only this component and returns, so the data and reminder
            // are set up once.
            if (this != SingletonMonoBehaviour<UserDataManager>.Instance) {
                Destroy(this);
                return;
            }

            LoadUserStatusData();
            LoadUserLocalData();
            LoadAnalyticsData();

            SingletonMonoBehaviour<MasterDataManager>.Instance.LoadI18nMaster(
                UserStatus.LanguageId
            );
            // Notification 10002 is cleared and then registered again with the same id. Each
            // launch therefore restarts the reminder 604800 seconds ahead (7 × 24 × 3600, one
            // week; the delay is in seconds, as the ticket timer's use of Notify shows). When
            // either key is missing from the language master, no new reminder is scheduled.
            SingletonMonoBehaviour<NotificationManager>.Instance.ClearNotification(
                10002
            );

            if (SingletonMonoBehaviour<MasterDataManager>.Instance.ExistI18NKey("REMIND_USER_IN_A_WEEK_TITLE")
                && SingletonMonoBehaviour<MasterDataManager>.Instance.ExistI18NKey("REMIND_USER_IN_A_WEEK")) {
                string title = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("REMIND_USER_IN_A_WEEK_TITLE");
                string message = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("REMIND_USER_IN_A_WEEK");

                SingletonMonoBehaviour<NotificationManager>.Instance.Notify(
                    title, message, 604800L,
                    10002
                );
            }
        }

        /// <summary>
        /// Currently starts only the ticket refill countdown; it is safe to call repeatedly because
        /// ActivateTicketRefillTimer ignores calls while the timer runs.
        /// </summary>
        public void ActivateAllTimer() {
            ActivateTicketRefillTimer();
        }

        /// <summary>
        /// Holds a bonus granted by the server until an Announce* method shows it and sets both
        /// fields to zero.
        /// </summary>
        struct BonusAsset {
            public int ruby;
            public int ticket;
        }

        private BonusAsset loginBonus;
        private BonusAsset episodeBonus;

        public bool HasLoginBonus() {
            return (loginBonus.ticket > 0 || loginBonus.ruby > 0);
        }

        /// <summary>
        /// The optional callback goes to the modal as "cbOk". If the bonus has tickets but no
        /// rubies, nothing is shown and nothing is cleared, so HasLoginBonus keeps returning true.
        /// </summary>
        public void AnnounceLoginBonus(System.Action cb = null) {
            if (!HasLoginBonus()) {
                return;
            }

            if (loginBonus.ruby > 0) {
                IDictionary<string, object> properties = new Dictionary<string, object>();
                properties.Add("cbOk", cb);
                properties.Add("title", SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("LOGIN_BONUS_TITLE"));
                // Exactly one ruby uses the singular text. Any higher count is placed into the
                // plural format string, e.g. 5 gives that text with {0} = 5.
                if (loginBonus.ruby == 1) {
                    properties.Add("message", SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("LOGIN_BONUS_RUBY_MESSAGE"));
                } else {
                    properties.Add("message", string.Format(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("LOGIN_BONUS_RUBIES_MESSAGE"), loginBonus.ruby));
                }

                UIManager.ShowModal(ModalName.MODAL_RUBY_PRIZE, properties);

                // Cleared only after the modal is queued, so calling this again does not show the
                // same bonus twice.
                loginBonus.ruby = 0;
                loginBonus.ticket = 0;
            }
        }

        /// <summary>
        /// Resets the schedule to available with zero ruby, day and next timestamp, then overwrites
        /// only the fields present under the "040002" entry. A reply without that entry leaves
        /// these defaults.
        /// </summary>
        public void ResponseEpisodeSchedule(MessagePackObject obj) {
            storyStatus.available = true;
            storyStatus.ruby = 0;
            storyStatus.day = 0;
            storyStatus.nextTimestamp = 0;

            foreach (KeyValuePair<MessagePackObject, MessagePackObject> _kvp in obj.AsDictionary()) {
                var _key = _kvp.Key.AsString();
                var _val = _kvp.Value;

                if (string.Equals("040002", _key)) {
                    foreach (KeyValuePair<MessagePackObject, MessagePackObject> _data in _val.AsDictionary()) {
                        var _subkey = _data.Key.AsString();
                        var _subval = _data.Value;

                        if (string.Equals("available", _subkey)) {
                            storyStatus.available = _subval.AsBoolean();
                        } else if (string.Equals("ruby", _subkey)) {
                            storyStatus.ruby = _subval.AsInt32();
                        } else if (string.Equals("day", _subkey)) {
                            storyStatus.day = _subval.AsInt32();
                        } else if (string.Equals("next_ts", _subkey)) {
                            storyStatus.nextTimestamp = _subval.AsInt32();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole mini-game status with the unpacked reply, not just the fields it
        /// contains.
        /// </summary>
        public void ResponseMiniGameStatus(MessagePackObject obj) {
            MiniGameStatus = MiniGameStatusResponse.Unpack(obj);
        }

        /// <summary>
        /// A non-map reply is ignored. Unlike ResponseVideoBonus, fields that are absent keep their
        /// previous values, because nothing is reset first.
        /// </summary>
        public void ResponseLoginBonus(MessagePackObject obj) {
            if (obj.IsDictionary) {
                foreach (KeyValuePair<MessagePackObject, MessagePackObject> _kvp in obj.AsDictionary()) {
                    var _key = _kvp.Key.AsString();
                    var _val = _kvp.Value;

                    if (string.Equals("bonus", _key)) {
                        foreach (KeyValuePair<MessagePackObject, MessagePackObject> _data in _val.AsDictionary()) {
                            if (string.Equals("ticket", _data.Key.AsString())) {
                                loginBonus.ticket = _data.Value.AsInt32();
                            } else if (string.Equals("ruby", _data.Key.AsString())) {
                                loginBonus.ruby = _data.Value.AsInt32();
                            }
                        }
                    }
                }
            }
        }

        public bool HasEpisodeBonus() {
            return (episodeBonus.ticket > 0 || episodeBonus.ruby > 0);
        }

        /// <summary>
        /// Works like AnnounceLoginBonus with chapter-complete texts: a ticket-only bonus is
        /// neither shown nor cleared.
        /// </summary>
        public void AnnounceEpisodeBonus(System.Action cb = null) {
            if (!HasEpisodeBonus()) {
                return;
            }

            if (episodeBonus.ruby > 0) {
                IDictionary<string, object> properties = new Dictionary<string, object>();
                properties.Add("cbOk", cb);
                properties.Add("title", SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("CHAPTER_COMPLETE_BONUS_TITLE"));
                if (episodeBonus.ruby == 1) {
                    properties.Add("message", SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("CHAPTER_COMPLETE_BONUS_RUBY_MESSAGE"));
                } else {
                    properties.Add("message", string.Format(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("CHAPTER_COMPLETE_BONUS_RUBIES_MESSAGE"), episodeBonus.ruby));
                }

                // Shown through GameUIManager, whereas the login bonus uses UIManager.
                GameUIManager.ShowModal(ModalName.MODAL_RUBY_PRIZE, properties);

                episodeBonus.ruby = 0;
                episodeBonus.ticket = 0;
            }
        }

        /// <summary>
        /// The "deeplink" field of this reply is stored as the video ad network name. When the
        /// reply is not a map, both values stay at their defaults.
        /// </summary>
        public void ResponseVideoBonus(MessagePackObject obj) {
            videoBonus = 0;
            videoAdNetwork = "unityads";

            if (obj.IsDictionary) {
                foreach (KeyValuePair<MessagePackObject, MessagePackObject> _kvp in obj.AsDictionary()) {
                    var _key = _kvp.Key.AsString();
                    var _val = _kvp.Value;

                    if (string.Equals("bonus", _key)) {
                        videoBonus = _val.AsInt32();
                    } else if (string.Equals("deeplink", _key)) {
                        videoAdNetwork = _val.AsString();
                    }
                }
            }
        }

        /// <summary>
        /// Starts from null and builds a new InviteData only for a map reply. Any one recognised
        /// key marks it valid; a map holding only unknown keys is dropped back to null.
        /// </summary>
        public void ResponseInviteData(MessagePackObject obj) {
            inviteData = null;

            if (obj.IsDictionary) {
                inviteData = new InviteData();
                var kvps = obj.AsDictionary();
                bool valid = false;
                foreach (var kvp in kvps) {
                    var _key = kvp.Key.AsString();
                    var _val = kvp.Value;

                    if (string.Equals("title", _key)) {
                        inviteData.Title = _val.AsString();
                        valid = true;
                    } else if (string.Equals("message", _key)) {
                        inviteData.Text = _val.AsString();
                        valid = true;
                    } else if (string.Equals("action_text", _key)) {
                        inviteData.ActionText = _val.AsString();
                        valid = true;
                    } else if (string.Equals("deeplink", _key)) {
                        inviteData.DeepLink = _val.AsString();
                        valid = true;
                    } else if (string.Equals("referrer", _key)) {
                        valid = true;
                        // A "referrer" entry counts as valid even when its value is not a map; in
                        // that case Referrer stays an empty dictionary.
                        inviteData.Referrer = new Dictionary<string, string>();

                        if (_val.IsDictionary) {
                            foreach (var referrerKvp in _val.AsDictionary()) {
                                inviteData.Referrer.Add(
                                    referrerKvp.Key.AsString(),
                                    referrerKvp.Value.AsString()
                                );
                            }
                        }
                    }
                }

                if (!valid) {
                    inviteData = null;
                }
            }
        }

        /// <summary>
        /// A non-map reply leaves the current list unchanged. A map reply clears it first, so a map
        /// with no "dramas" key leaves the list empty. Each element of "dramas" becomes one AdData:
        /// unknown keys are skipped, and fields that are absent stay null or 0.
        /// </summary>
        public void ResponseAdURL(MessagePackObject obj){
            if (obj.IsDictionary) {
                AdDataList.Clear ();
                foreach (var kvp in obj.AsDictionary()) {
                    var _key = kvp.Key.AsString ();
                    var _value = kvp.Value;
                    if (string.Equals ("dramas", _key)) {
                        foreach (var _listData in _value.AsList()) {
                            AdData _data = new AdData ();
                            foreach (var _adData in _listData.AsDictionary ()) {
                                var _tmpKey = "image";
                                if (string.Equals(_tmpKey, _adData.Key.AsString())) {
                                    _data.Image = _adData.Value.AsString ();
                                    continue;
                                }
                                _tmpKey = "package_name";
                                if (string.Equals (_tmpKey, _adData.Key.AsString())) {
                                    _data.PackageName = _adData.Value.AsString ();
                                    continue;
                                }
                                _tmpKey = "url";
                                if (string.Equals (_tmpKey, _adData.Key.AsString())) {
                                    _data.Url = _adData.Value.AsString ();
                                    continue;
                                }
                                // Every string in the "at" array is appended to AtList in order.
                                _tmpKey = "at";
                                if (string.Equals(_tmpKey, _adData.Key.AsString())){
                                    var _atList = _adData.Value;
                                    foreach (var _atData in _atList.AsList()) {
                                        _data.AtList.Add (_atData.AsString ());
                                    }
                                }
                                _tmpKey = "weight";
                                if (string.Equals (_tmpKey, _adData.Key.AsString())) {
                                    _data.Weight = _adData.Value.AsInt32 ();
                                    continue;
                                }
                            }
                            AdDataList.Add (_data);
                        }
                    }
                }
            }
      }

        /// <summary>
        /// Same parsing rules as ResponseLoginBonus, but into episodeBonus, which
        /// AnnounceEpisodeBonus later shows.
        /// </summary>
        public void ResponseEpisodeBonus(MessagePackObject obj) {
            if (obj.IsDictionary) {
                foreach (KeyValuePair<MessagePackObject, MessagePackObject> _kvp in obj.AsDictionary()) {
                    var _key = _kvp.Key.AsString();
                    var _val = _kvp.Value;

                    if (string.Equals("bonus", _key)) {
                        foreach (KeyValuePair<MessagePackObject, MessagePackObject> _data in _val.AsDictionary()) {
                            if (string.Equals("ticket", _data.Key.AsString())) {
                                episodeBonus.ticket = _data.Value.AsInt32();
                            } else if (string.Equals("ruby", _data.Key.AsString())) {
                                episodeBonus.ruby = _data.Value.AsInt32();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the status with the unpacked reply and reports any rise in points. For example,
        /// 120 points before and 150 after gives a gain of 30, which is placed into the
        /// POINT_GET_COMPLETE text. No message appears when points fall or stay the same, inside
        /// MiniGamesScene, or when the key is missing. The new status is always written to disk.
        /// </summary>
        public void ResponseUserStatusRequest(MessagePackObject value) {
            int previousPoint = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point;
            SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus = UserStatusData.Unpack(value);
            int gain = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point - previousPoint;

            if (gain > 0 && !SingletonMonoBehaviour<GlobalSceneManager>.Instance.IsCurrentScene("MiniGamesScene") && SingletonMonoBehaviour<MasterDataManager>.Instance.ExistI18NKey("POINT_GET_COMPLETE")) {
                GlobalSceneManager.ShowMessageModal(string.Format(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("POINT_GET_COMPLETE"), gain.ToString()), "", () => { }, null);
            }

            SaveUserStatusData();
        }

        /// <summary>
        /// Every failure path ends with a fresh AnalyticsData: editor mode, a missing file, a
        /// failed read, or a size check that fails. The data is read into a temporary object, so a
        /// partial read never becomes the live data.
        /// </summary>
        public void LoadAnalyticsData() {
            if (EditorInteractManager.IsInEditorMode()) {
                analytics = new AnalyticsData();

                return;
            }

            if (!SingletonMonoBehaviour<FileIOManager>.Instance.Exists(AnalyticsDataPath)) {
                analytics = new AnalyticsData();
                return;
            }

            AnalyticsData tmpAnalyticsData = new AnalyticsData();
            if (!SingletonMonoBehaviour<FileIOManager>.Instance.ReadBinary(AnalyticsDataPath, tmpAnalyticsData.Read)) {
                analytics = new AnalyticsData();
                return;
            }

            analytics = tmpAnalyticsData;

            if (!AnalyticsHelper.ValidateSize(analytics)) {
                analytics = new AnalyticsData();
            }
        }

        /// <summary>
        /// Removes the whole "usr" folder, which holds the status, local and analytics files
        /// together.
        /// </summary>
        public static void DeleteUserData(){
            FileUtil.Delete (UserDataRootPath);
        }

        /// <summary>
        /// Skipped in editor mode, matching LoadAnalyticsData, which never reads from disk there.
        /// </summary>
        public void SaveAnalyticsData() {
            if (EditorInteractManager.IsInEditorMode()) {
                return;
            }

            if (Analytics != null) {
                SingletonMonoBehaviour<FileIOManager>.Instance.WriteBinary(AnalyticsDataPath, Analytics.Write);
            }
        }

        /// <summary>
        /// A missing file or JSON that fails to parse both give a default UserLocalData, so
        /// UserLocal is never left with stale or partial values.
        /// </summary>
        public void LoadUserLocalData() {
            if (EditorInteractManager.IsInEditorMode()) {
                UserLocal = new UserLocalData();

                return;
            }

            if (!SingletonMonoBehaviour<FileIOManager>.Instance.Exists(UserLocalDataPath)) {
                UserLocal = new UserLocalData();
                return;
            }

            UserLocalData tmpUserLocalData;
            if (!UserLocalData.FromJson(File.ReadAllText(UserLocalDataPath), out tmpUserLocalData)) {
                UserLocal = new UserLocalData();
            } else {
                UserLocal = tmpUserLocalData;
            }
        }

        /// <summary>
        /// Writes only when serialisation succeeds; a failed ToJson leaves the previous file as it
        /// was.
        /// </summary>
        public void SaveUserLocalData() {
            if (EditorInteractManager.IsInEditorMode()) {
                return;
            }

            if (UserLocal != null) {
                string jsonString = "";
                if (UserLocal.ToJson(out jsonString)) {
                    File.WriteAllText(UserLocalDataPath, jsonString);
                }
            }
        }

        /// <summary>
        /// Unlike the analytics and local data, status load and save have no editor-mode check.
        /// </summary>
        void SaveUserStatusData() {
            SingletonMonoBehaviour<FileIOManager>.Instance.WriteBinary(UserStatusDataPath, UserStatus.Write);
        }

        /// <summary>
        /// Reads into the existing UserStatus object, which is created lazily if needed. The
        /// boolean result is ignored, so a missing or unreadable file leaves whatever Read left in
        /// place.
        /// </summary>
        public void LoadUserStatusData() {
            SingletonMonoBehaviour<FileIOManager>.Instance.ReadBinary(UserStatusDataPath, UserStatus.Read);
        }

        /// <summary>
        /// Returns 0 for a null product or an ID that has no entry; otherwise returns the stored
        /// count.
        /// </summary>
        public int GetLocalProductNum(LocalProductMasterData product) {
            if (product == null) {
                return 0;
            }

            if (!LocalProducts.ContainsKey(product.ID)) {
                return 0;
            }

            return LocalProducts[product.ID];
        }

        /// <summary>
        /// Saves the name as the local default and, when a drama save is loaded, also writes it
        /// into that save, marks the save dirty and writes it out. It then sends the change to the
        /// server and reapplies the scene state so the new name is shown.
        /// </summary>
        public void SetCharacterName(string newName = "") {
            SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.DefaultName = newName;
            SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();

            if (SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaSaveData != null) {
                SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaSaveData.NickName = newName;
                SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaSaveData.IsDirty = true;
                SingletonMonoBehaviour<GameManager>.Instance.WriteData(SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaSaveData);
            }

            // Update REMOTE User Details
            SingletonMonoBehaviour<GameManager>.Instance.UpdateRemoteUserData();

            SceneStateManager.ReapplyState(SingletonMonoBehaviour<GameManager>.Instance.Engine);
        }

        /// <summary>
        /// Expects GameManager to have a loaded drama save.
        /// </summary>
        public void SetEpisodeSaveDirty(bool isDirty = true) {
            SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaSaveData.IsDirty = isDirty;
        }

        /// <summary>
        /// Set while the countdown coroutine runs, so ActivateTicketRefillTimer never starts a
        /// second one.
        /// </summary>
        bool ticketRefillTimerRunning;

        /// <summary>
        /// Returns at once when no refill is pending, without setting the flag.
        /// </summary>
        IEnumerator GiftTicketCountDownTimer() {
            if (!IsRefillingTicket()) {
                yield break;
            }
            ticketRefillTimerRunning = true;

            SingletonMonoBehaviour<NotificationManager>.Instance.ClearNotification(10001);

            string title = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("TICKET_REFILL_TITLE");
            string message = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("TICKET_REFILL_MESSAGE");

            // Notification 10001 is replaced with one that fires after the remaining seconds, so
            // the player is told even if the app is closed.
            SingletonMonoBehaviour<NotificationManager>.Instance.Notify(title, message, GetTimeTillRefillTicket(), 10001);

            // Checks twice a second in real time, so a changed Time.timeScale does not slow or
            // stop the countdown.
            while (GetTimeTillRefillTicket() > 0) {
                yield return new WaitForSecondsRealtime(0.5f);
            }

            // The flag is cleared before the request, so a later ActivateTicketRefillTimer call
            // can start a new countdown for the next refill.
            ticketRefillTimerRunning = false;
            SingletonMonoBehaviour<ApiManager>.Instance.RequestTicketRefill();
        }

        public void ActivateTicketRefillTimer() {
            if (!ticketRefillTimerRunning) {
                StartCoroutine(GiftTicketCountDownTimer());
            }
        }

        /// <summary>
        /// A NextTicketTimeStamp of 0 or less means no refill is scheduled.
        /// </summary>
        public bool IsRefillingTicket() {
            return UserStatus.NextTicketTimeStamp > 0;
        }

        /// <summary>
        /// Seconds left until the refill, with the current time truncated. For example, a timestamp
        /// of 1000 and a time of 940.7 give 1000 − 940 = 60. The result is negative once the time
        /// has passed.
        /// </summary>
        public long GetTimeTillRefillTicket() {
            double currTime = TimeUtil.SecondsSinceEpoch;

            return UserStatus.NextTicketTimeStamp - (long)currTime;
        }

        /// <summary>
        /// Only the bonus value from the last ResponseVideoBonus decides this; the video timestamp
        /// is not checked.
        /// </summary>
        public bool IsVideoBonusAvailable() {
            return (videoBonus > 0);
        }

        public long GetTimeTillVideoBonus() {
            double currTime = TimeUtil.SecondsSinceEpoch;

            return UserStatus.NextVideoBonusTimeStamp - (long)currTime;
        }
    }
}
