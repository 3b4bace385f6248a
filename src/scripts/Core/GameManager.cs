/*
 * Runs one story-playback session. A start path (server save, XML manifest, editor script, or
 * download from a server address) loads save records, switches to the game scene, resolves the
 * chapter's manifest and assets, and gives the script to a CommandThreadV1 that FadeAnimation
 * later runs. Most members share LoadedDramaData, LoadedSaveData and LoadedDramaSaveData; Init
 * nulls them, so StartGame assigns them after its scene-load callback calls Init. Download
 * coroutines yield "failed" on failure and callers check IsSuccess on the CoroutineWithData
 * wrapper. Saves live under the persistent data path; manifests and assets are cached per package
 * under the temporary cache path.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using MsgPack;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using QuavoTo.V1;
using Ionic.Zip;
using Newtonsoft.Json;

namespace QuavoTo
{
    /// <summary>
    /// Singleton coordinator for the game scene. Awake destroys any extra copy of this component,
    /// so only the Instance keeps the session state. Many members therefore reach the state through
    /// SingletonMonoBehaviour&lt;GameManager&gt;.Instance rather than through this.
    /// </summary>
    public class GameManager : SingletonMonoBehaviour<GameManager>
    {
        /// <summary>
        /// Upper limit, in seconds of accumulated Time.deltaTime, that FadeAnimation waits for the
        /// thread to report IsReadyToPlay. When it is reached, the fade-in goes ahead anyway.
        /// </summary>
        const int maxFadeDuration = 5;

        public const int TEMPORARY_SLOT = 0;
        /// <summary>
        /// Slot numbers become the last folder segment of save paths. For example, drama 5, episode
        /// 2, slot 1 resolves to the segments data, ep, 5, 2, 1 under the persistent data path.
        /// </summary>
        public const int DEFAULT_SAVE_SLOT = 1;

        /// <summary>
        /// Folder names for the persistent save tree. Episode saves go under data/ep, per-drama
        /// records under data/dm, and chapter backups under data/bk; the two cache folders below
        /// sit under the temporary cache path instead.
        /// </summary>
        private const string USER_SAVE_DATA_ROOT = "data";
        private const string USER_EPISODE_SAVE_DATA_DIRECTORY = "ep";
        private const string USER_DRAMA_SAVE_DATA_DIRECTORY = "dm";
        private const string USER_SAVE_BACKUP_DIRECTORY = "bk";
        private const string DRAMA_ASSET_DIRECTORY = "assets";
        private const string DRAMA_MANIFEST_DIRECTORY = "manifests";

        /// <summary>
        /// Parent transform for runtime engine objects. LoadComponents looks for or creates the
        /// engine child here, and Clear destroys every child of it.
        /// </summary>
        [SerializeField]
        private Transform Wrap;

        /// <summary>
        /// Null after Clear until LoadComponents finds or recreates the engine child under Wrap, so
        /// members that read engine.Manifest need StartGame's scene callback to have run first.
        /// </summary>
        public CommandEngine engine;
        /// <summary>
        /// Thread now playing the chapter. StartGameV1 creates it as a child of the engine; Stop,
        /// EndChapter and _ResumeGame destroy its GameObject and null this field.
        /// </summary>
        private CommandThread activeThread;

        /// <summary>
        /// Mirrors UserLocal.InGame. SetInGameFlg and SetOutGameFlg change both together, and
        /// Update only fires the rotation callback while this is true.
        /// </summary>
        private bool m_isInGame;
        private StandaloneConfigAsset _individualConfig;


        // user save data
        public DramaMasterData LoadedDramaData;
        /// <summary>
        /// Record for the current drama, episode and slot. Its ChapterId and StoryId pick the
        /// chapter and episode manifests, and its Path decides where WriteData stores it.
        /// </summary>
        public UserSaveData LoadedSaveData;
        public UserDramaSaveData LoadedDramaSaveData;

        public int targetFrameRate
        {
            get
            {
                return 60;
            }
        }

        public CommandEngine Engine
        {
            get
            {
                return this.engine;
            }
        }
        public bool IsInGame
        {
            get
            {
                return this.m_isInGame;
            }
        }
        /// <summary>
        /// Returns an empty string when no drama record is loaded. Unlike PlayerName, it does not
        /// substitute a placeholder in editor mode.
        /// </summary>
        public string InGameName
        {
            get
            {
                if (LoadedDramaSaveData == null)
                {
                    return "";
                }
                return LoadedDramaSaveData.NickName;
            }
        }

        public StandaloneConfigAsset individualConfig
        {
            get
            {
                // Loaded from Resources on the first read and cached afterwards. The setter below
                // discards assigned values, so this is the only way the field is filled.
                _individualConfig = _individualConfig ?? Resources.Load<StandaloneConfigAsset>(ENGINE_V1_COMPONENT.INDIVIDUAL_CNF_FILE);
                return _individualConfig;
            }
            set
            {
            }
        }

        public int CurrentEpisodeId
        {
            get
            {
                // Returns 0 when no save is loaded, so callers cannot tell "nothing loaded" from a
                // real id of 0.
                if (LoadedSaveData == null)
                {
                    return 0;
                }
                return LoadedSaveData.EpisodeId;
            }
        }

        public int CurrentDramaId
        {
            get
            {
                if (LoadedDramaData == null)
                {
                    return 0;
                }
                return LoadedDramaData.DramaId;
            }
        }

        public string PlayerName
        {
            get
            {
                // In editor mode the literal "<Player>" is returned even when a drama record
                // exists. ReplacePlayerName therefore shows that placeholder in editor previews,
                // and FadeAnimation treats the name as non-empty.
                if (EditorInteractManager.IsInEditorMode())
                {
                    return "<Player>";
                }
                if (LoadedDramaSaveData == null)
                {
                    return "";
                }
                return LoadedDramaSaveData.NickName;
            }
        }


        public CommandThread ActiveThread
        {
            get
            {
                return activeThread;
            }
        }


        void Start()
        {
            // Installs GameResProvider only when no provider is set yet, so one assigned earlier
            // elsewhere is kept, and ResourceMeta is pointed at the same object.
            if (ResourcesProvider.provider == null)
            {
                ResourcesProvider.provider = new GameResProvider();
                ResourceMeta.SetProvider(ResourcesProvider.provider as ResourceMeta.Provider);
            }
        }

        void Update()
        {
            // Polls the orientation every frame. The stored value changes on any difference, but
            // the rotation callback runs only while in game and only when one is set.
            var newOrientation = getOrientation();
            if (m_orientation != newOrientation)
            {
                m_orientation = newOrientation;
                if (this.IsInGame && m_deviceRotateCB != null)
                {
                    m_deviceRotateCB.Invoke();
                }
            }
        }

        /// <summary>
        /// Starts as Portrait, so the first Update on a landscape device counts as a change.
        /// </summary>
        private DeviceOrientation m_orientation = DeviceOrientation.Portrait;
        private Action m_deviceRotateCB;


        #region Lifecycle

        public void Awake()
        {
            // A duplicate destroys only this component, not its GameObject, and returns before
            // Init, so settings and cleared state come only from the singleton.
            if (this != SingletonMonoBehaviour<GameManager>.Instance)
            {
                Destroy(this);
                return;
            }
            Init();
        }

        /// <summary>
        /// シーン遷移時に発動
        /// </summary>
        public void Init()
        {
            // Runs from Awake and again from every StartGame scene load. It sets the frame-rate
            // cap, forgets all loaded data, and reconfigures prefabs for the current language.
            Debug.Log("GameManager.init");
            Application.targetFrameRate = targetFrameRate;
            Debug.LogFormat("Application.targetFrameRate:{0}", Application.targetFrameRate);
            // Clearing here is why StartGame assigns the loaded data after calling Init inside its
            // callback; reversing that order would leave all three fields null during play.
            this.LoadedSaveData = null;
            this.LoadedDramaData = null;
            this.LoadedDramaSaveData = null;

            // Scene切り替え直後にも店舗分岐などに用いているのでここで設定する
            ConfigurePrefabs();
        }

        /// <summary>
        /// 全オブジェクト削除
        /// </summary>
        public void Clear()
        {
            // Destroys everything under Wrap, including the engine object, and drops the
            // references, so LoadComponents must run before engine members are used again.
            Wrap.DestroyChildren();
            this.engine = null;
            this.activeThread = null;
        }

        /// <summary>
        /// 復数タイトルシーン利用対応
        /// </summary>
        public void LoadComponents()
        {
            // Reuses an existing child named "engine" when one is found and creates one otherwise.
            // The same call works whether or not Clear ran earlier.
            this.engine = Wrap.transform.Find<CommandEngine>("engine");
            if (this.engine == null)
            {
                this.engine = Wrap.transform.AddChildGameObjectComponent<CommandEngine>("engine");
            }
        }

        #endregion

        #region Standalone Start

        public async Task StartOnLocalServer(string ipaddress, string langCode, int episode, int chapter, int commandID, int slot = DEFAULT_SAVE_SLOT)
        {
        }

        /// <summary>
        /// Chapter selection is by EpisodeId and ChapterId values, unlike GetChapterManifest, which
        /// indexes by position. The assets list is null if either the episode or the chapter id has
        /// no match.
        /// </summary>
        private async Task<bool> DownloadFromLocalServer(string ipaddress, int episode, int chapter, int commandID, string manifest, int slot = DEFAULT_SAVE_SLOT)
        {
            QuavoToManifest quavoToManifest = XmlUtil.DeserializeXml<QuavoToManifest>(manifest);
            EpisodeManifest episodeManifest = quavoToManifest.Episodes.Where(ep => ep.EpisodeId == episode).FirstOrDefault();
            List<AssetManifest> assets = episodeManifest?.Chapters.Where(chap => chap.ChapterId == chapter)?.FirstOrDefault()?.Assets;
            if (!await DownloadAssetsFromLocalServer(ipaddress, quavoToManifest.PackageName, assets))
            {
                return false;
            }

            // The drama record is built locally with DramaId 0 and the server address as its
            // title. Saves for this path therefore share drama 0 with the manifest and editor
            // starts.
            DramaMasterData d = new DramaMasterData();
            d.DramaId = 0;
            d.title = ipaddress;
            d.PackageName = quavoToManifest.PackageName;
            d.EpisodeList = quavoToManifest.Episodes.Select(ep => new EpisodeMasterData { EpisodeId = ep.EpisodeId }).ToList();
            UserSaveData s = LoadSaveDataCreateIfMissing(d.DramaId, episode, slot);
            s.StoryId = episode;
            s.ChapterId = chapter;
            s.CommandId = commandID;

            // Passing the manifest text makes StartGame choose StartInEditorMode, so LoadManifest
            // and the server asset check are not used on this path.
            StartGame(d, s, manifest);

            return true;
        }

        /// <summary>
        /// Downloads each asset in order, awaiting one before the next, with up to 3 retries each.
        /// The URL is the address plus "/" plus the asset path, and the file is stored under the
        /// package folder by its path rather than its hash.
        /// </summary>
        private async Task<bool> DownloadAssetsFromLocalServer(string ipaddress, string packageName, List<AssetManifest> assets)
        {
            var total = assets.Count;
            var cnt = 0;
            bool downloadSuccess = true;
            foreach (var asset in assets)
            {
                string url = ipaddress + "/" + asset.Path;
                string path = ToDramaAssetPath(asset.Path, packageName);
                var cond = new Dictionary<string, object>
                {
                    {"retry", 3},
                };
                var r = await SingletonMonoBehaviour<DownloadManager>.Instance.DownloadAssetAsync(url, path, cond, null);
                if (r)
                {
                    cnt++;
                    // Progress counts only successful files. For example, after 3 of 4 succeed it
                    // reports 0.75. A failure does not stop the loop; the remaining assets are
                    // still tried and the method then returns false.
                    float p = (float)cnt / total;
                    SingletonMonoBehaviour<GameUIManager>.Instance.Loading?.Progress(p);
                }
                else
                {
                    downloadSuccess = false;
                }
            }

            // Waits until every asset has been counted or a failure has been recorded. The final
            // progress of 1 is reported only on full success.
            await new WaitUntil(() => total == cnt || !downloadSuccess);
            if (!downloadSuccess)
            {
                return false;
            }

            SingletonMonoBehaviour<GameUIManager>.Instance.Loading?.Progress(1f);
            return true;
        }

        public void StartWithManifest(string manifest, int episode, int chapter, int commandID, int slot = DEFAULT_SAVE_SLOT)
        {
            // Same setup as the local-server path, but with no download. The manifest is parsed
            // only for the package name and episode ids, and StartGame parses it again in
            // StartInEditorMode.
            QuavoToManifest quavoToManifest = XmlUtil.DeserializeXml<QuavoToManifest>(manifest);
            DramaMasterData d = new DramaMasterData();
            d.DramaId = 0;
            d.PackageName = quavoToManifest.PackageName;
            d.EpisodeList = quavoToManifest.Episodes.Select(ep => new EpisodeMasterData { EpisodeId = ep.EpisodeId }).ToList();

            UserSaveData s = LoadSaveDataCreateIfMissing(d.DramaId, episode, slot);
            s.StoryId = episode;
            s.ChapterId = chapter;
            s.CommandId = commandID;
            StartGame(d, s, manifest);
        }

        public void StartWithScript(string script, string canvasURL, int commandID, int slot = DEFAULT_SAVE_SLOT)
        {
            // ダウンロードスクリプト開始も考慮してnullチェック
            if (string.IsNullOrEmpty(script))
            {
                return;
            }

            // Load Canvas
            if (canvasURL != null && !CanvasManager.Load(canvasURL))
            {
                // A null canvasURL skips canvas loading entirely. A non-null one that fails to
                // load stops the start before any save data is touched.
                return;
            }

            // create dummy dmd
            DramaMasterData d = new DramaMasterData();
            // The placeholder drama uses package "Editor" and id 0, and the save comes from drama
            // 0, episode 1, in the given slot.
            d.PackageName = "Editor";
            d.DramaId = 0;

            // create dummy sd
            UserSaveData s = LoadSaveDataCreateIfMissing(d.DramaId, 1, slot);
            s.CommandId = commandID;
            // Only the script argument is passed, so StartGame runs StartInEditorWithScript and
            // loads the editor UI components.
            StartGame(d, s, null, script);
        }

        private void SetInGameFlg(UserSaveData save)
        {
            m_isInGame = true;
            // Saves user-local data immediately, so the in-game flag and the last played drama and
            // episode are kept on disk.
            SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.InGame = true;
            SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.LastPlayedDramaId = save.DramaId;
            SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.LastPlayedEpisodeId = save.EpisodeId;
            SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
        }

        public void SetOutGameFlg()
        {
            m_isInGame = false;
            SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.InGame = false;
            SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
        }

        /// <summary>
        /// SaveData一覧取得API Response取得
        /// </summary>
        /// <param name="response"></param>
        public void ResponseSaveData(MessagePackObject response)
        {
            // Merges server save records into local files. Per-episode records come from the list
            // under "050005". Per-drama nickname records come from the optional list under
            // "050014".
            var body = response.AsDictionary();

            body.FirstOrDefault(pair => pair.Key == "050005").Value.AsList().ToList().ForEach(save =>
            {
                UserSaveData data = UserSaveData.Unpack(save);
                UserSaveData s = LoadSaveDataCreateIfMissing(data.DramaId, data.EpisodeId, data.SaveSlot);
                // Same drama and episode but a different chapter means the local copy is out of
                // date. Every field is overwritten, Point becomes ChapterId minus 1 (server
                // chapter 3 gives Point 2), and history is cleared. When CommandId is 1 the record
                // is also stored as that chapter's backup.
                if (s.DramaId == data.DramaId && s.EpisodeId == data.EpisodeId && s.ChapterId != data.ChapterId)
                {
                    s.DramaId = data.DramaId;
                    s.EpisodeId = data.EpisodeId;
                    s.StoryId = data.StoryId;
                    s.ChapterId = data.ChapterId;
                    s.LanguageId = data.LanguageId;
                    s.CommandId = data.CommandId;
                    s.SaveSlot = data.SaveSlot;
                    s.LastPlayedAt = data.LastPlayedAt;
                    s.Serial = data.Serial;
                    s.Version = data.Version;
                    s.Point = data.ChapterId - 1;
                    s.HistoryTextIDs?.Clear();
                    WriteData(s);
                    if (s.CommandId == 1)
                    {
                        WriteBackupData(s);
                    }
                }
                else if (s.DramaId == data.DramaId && s.EpisodeId == data.EpisodeId && s.ChapterId == data.ChapterId)
                {
                    // Same chapter with server CommandId 0 restores the chapter backup when one
                    // matches, reloads the save, and resets CommandId to 1. Serial, LastPlayedAt
                    // and Point still come from the server values. Any other same-chapter case
                    // leaves the local file as it is.
                    if (data.CommandId == 0)
                    {
                        SingletonMonoBehaviour<GameManager>.Instance.CopyBackupToSaveIfExists(data.DramaId, data.EpisodeId, data.ChapterId, data.SaveSlot);
                        s = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveDataCreateIfMissing(data.DramaId, data.EpisodeId, data.SaveSlot);
                        s.CommandId = 1;
                        s.Serial = data.Serial;
                        s.LastPlayedAt = data.LastPlayedAt;
                        s.Point = data.ChapterId - 1;
                        SingletonMonoBehaviour<GameManager>.Instance.WriteData(s);
                    }
                }
            });

            if (body.Any(pair => pair.Key == "050014"))
            {
                body.FirstOrDefault(pair => pair.Key == "050014").Value.AsList().ToList().ForEach(save =>
                {
                    // Each drama record replaces LoadedDramaSaveData, so after the loop it holds
                    // the last record in the list. Only the nickname is copied before writing.
                    var dramaData = UserDramaSaveData.Unpack(save);
                    LoadedDramaSaveData = SingletonMonoBehaviour<GameManager>.Instance.LoadDramaSaveDataCreateIfMissing(dramaData.DramaId);
                    if (LoadedDramaSaveData.DramaId == dramaData.DramaId)
                    {
                        LoadedDramaSaveData.NickName = dramaData.NickName;
                        SingletonMonoBehaviour<GameManager>.Instance.WriteData(LoadedDramaSaveData);
                    }
                });
            }
        }

        /// <summary>
        /// ゲームスタート要求
        /// </summary>
        /// <param name="dramaId"></param>
        /// <param name="episodeId"></param>
        /// <param name="slot"></param>
        public void RequestGameStart(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
        {
            // ゲームスタート
            UserSaveData saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dramaId, episodeId, slot);
            // The chapter sent with the start request comes from the local save, or is 1 when none
            // exists. The loading overlay stays until the request succeeds or fails.
            DramaMasterData dmd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(dramaId);
            int chapterId = 1;
            if (saveData != null)
            {
                chapterId = saveData.ChapterId;
            }

            GNUIBase loading = GlobalSceneManager.ShowLoading(true);
            SingletonMonoBehaviour<ApiManager>.Instance.RequestEpisodeStart(dramaId, episodeId, chapterId, slot, () =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }
                // The save is read again after the request instead of reusing the copy read before
                // it, and that copy is what StartGame receives. On failure only the overlay is
                // hidden and no game starts.
                saveData = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dramaId, episodeId, slot);
                EpisodeMasterData episodeMasterData = SingletonMonoBehaviour<MasterDataManager>.Instance.GetEpisodeMasterData(episodeId);
                Dictionary<string, object> dataEP = new Dictionary<string, object>
                {
                    {"DramaMasterData", dmd},
                    {"EpisodeMasterData", episodeMasterData}
                };

                SingletonMonoBehaviour<GameManager>.Instance.StartGame(dmd, saveData);
            },() =>
            {
                if (loading != null)
                {
                    loading.Hide();
                }
            });
        }

        public void StartGame(DramaMasterData dmd, UserSaveData save, string manifest = null, string script = null)
        {
            // in-game flg
            SingletonMonoBehaviour<DownloadManager>.Instance.DestroyAllDownload();
            // The order before the scene load is: cancel downloads, mark in game, prepare debug
            // overrides for the package, then deactivate UIManager when it exists.
            this.SetInGameFlg(save);
            if (SingletonMonoBehaviour<DebugManager>.Instance.ExportCurrentDrama || SingletonMonoBehaviour<DebugManager>.Instance.ResourcesOverride)
            {
                SingletonMonoBehaviour<DebugManager>.Instance.InitOverride(dmd.PackageName);
            }
            if(SingletonMonoBehaviour<UIManager>.IsInstantiated())
            {
                SingletonMonoBehaviour<UIManager>.Instance.Activate(false);
            }

            // MySceneスタート
            GlobalSceneManager.LoadGameScene(() =>
            {
                // componentの整理
                SingletonMonoBehaviour<DownloadManager>.Instance.ClearCachedPool();
                SingletonMonoBehaviour<GameUIManager>.Instance.Activate(true);
                // InitAllGameObjects clears the engine and UI state, and Init clears the loaded
                // data. Both must come before the assignments below.
                this.InitAllGameObjects();
                this.Init();

                LoadedDramaData = dmd;
                LoadedSaveData = save;
                LoadedDramaSaveData = LoadDramaSaveDataCreateIfMissing(dmd.DramaId);

                // Load CommandCore
                if (!string.IsNullOrEmpty(script))
                {
                    SingletonMonoBehaviour<GameUIManager>.Instance.LoadComponentsEditor();
                }
                else
                {
                    SingletonMonoBehaviour<GameUIManager>.Instance.LoadComponents();
                }
                // Has to follow InitAllGameObjects, whose Clear dropped the engine. The coroutines
                // started below read engine.Manifest through this reference.
                this.LoadComponents(); // GameMasterに再格納

                // ローディング開始
                if (SingletonMonoBehaviour<GameUIManager>.Instance.Loading != null)
                {
                    SingletonMonoBehaviour<GameUIManager>.Instance.Loading.Open();
                }
                // Start path priority is script first, then manifest text, then the server
                // download. So a non-empty script overrides any manifest passed with it.
                if (!string.IsNullOrEmpty(script))
                {
                    base.StartCoroutine(StartInEditorWithScript(script, "Editor"));
                }
                else if (!string.IsNullOrEmpty(manifest))
                {
                    base.StartCoroutine(StartInEditorMode(manifest));
                }
                else
                {
                    base.StartCoroutine(this.DownloadAssetAndStart());
                }

                // Auto speed and volumes are applied from user-local settings on every start.
                // SetAutoSpeed also writes the same speed back to UserLocal.
                SetAutoSpeed(SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.AutoDialogSpeed);
                AudioManager.SetVolume(AudioGroup.GroupType.BGM, SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.BGMVolume);
                AudioManager.SetVolume(AudioGroup.GroupType.VOICE, SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.VoiceVolume);
                AudioManager.SetVolume(AudioGroup.GroupType.SFX, SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.SFXVolume);

                // Called at the end of the callback, after LoadedSaveData has been assigned.
                LoadedSaveData.EnableHistoryLog();
            });
        }

        /// <summary>
        /// Does nothing when no thread is active. Otherwise it restarts the whole game, including
        /// the scene load, at the given command.
        /// </summary>
        public void ResumeGame(int commandId)
        {
            if (this.ActiveThread == null)
            {
                return;
            }
            base.StartCoroutine(_ResumeGame(commandId));        
        }

        IEnumerator _ResumeGame(int commandId)
        {
            // Waits frame by frame until the thread reports IsTerminated before destroying it.
            // Only then are the new command id and the same drama and save passed to StartGame.
            this.ActiveThread.Terminate();

            while (!this.ActiveThread.IsTerminated)
            {
                yield return null;
            }
            Destroy(this.ActiveThread.gameObject);
            this.activeThread = null;

            this.LoadedSaveData.CommandId = commandId;
            this.StartGame(this.LoadedDramaData, this.LoadedSaveData);
        }

        IEnumerator DownloadAssetAndStart()
        {
            // Wraps the server download. On failure it shows a modal whose two callbacks both
            // start this coroutine again, so retries repeat for as long as the user keeps
            // answering it.
            var co = new CoroutineWithData(this, this._DownloadAssetAndStart());
            yield return co.Coroutine;

            // ダウンロード失敗
            if (!co.IsSuccess)
            {
                var title = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("DOWNLOAD_FAILED_MESSAGE");
                SingletonMonoBehaviour<GameUIManager>.Instance.ShowMessageModal(title, "", () =>
                {
                    base.StartCoroutine(this.DownloadAssetAndStart());
                }, () =>
                {
                    base.StartCoroutine(this.DownloadAssetAndStart());
                }, true);
            }
        }

        private EpisodeManifest GetEpisodeManifest()
        {
            if (this.engine.Manifest == null)
            {
                return null;
            }

            // Indexes by position: StoryId 2 reads Episodes[1]. Values below 1 or past the list
            // end return null instead of throwing.
            int epIdx = LoadedSaveData.StoryId - 1;
            if (epIdx < 0 || epIdx >= this.engine.Manifest.Episodes.Count)
            {
                return null;
            }
            return this.engine.Manifest.Episodes[epIdx];
        }

        private List<AssetManifest> GetAllOtherAssets()
        {
            // Collects assets of chapters after the current one in the same episode, keyed by hash
            // so each file appears once. For example, at chapter 2 of chapters 1 to 4 it gathers
            // chapters 3 and 4, and the current chapter is left out.
            EpisodeManifest episodeManifest = this.GetEpisodeManifest();
            if (episodeManifest == null)
            {
                return null;
            }
            Dictionary<string, AssetManifest> assets = new Dictionary<string, AssetManifest>();
            ChapterManifest chapterManifest = GetChapterManifest();
            if (chapterManifest == null)
            {
                return null;
            }
            var chapId = chapterManifest.ChapterId;
            episodeManifest.Chapters.OrderBy(c => c.ChapterId).Where(ch => ch.ChapterId > chapId).ToList().ForEach(c =>
            {
                c.Assets.ForEach(asset =>
                {
                    // The first chapter that lists a hash keeps its entry; later duplicates are
                    // skipped.
                    if (!assets.ContainsKey(asset.Hash))
                    {
                        assets.Add(asset.Hash, asset);
                    }
                });
            });
            return new List<AssetManifest>(assets.Values);
        }


        private ChapterManifest GetChapterManifest()
        {
            if (this.engine.Manifest == null)
            {
                return null;
            }

            // Both lookups are positional: StoryId 1 and ChapterId 3 read Episodes[0].Chapters[2].
            // Any index out of range returns null.
            int epIdx = LoadedSaveData.StoryId - 1;
            if (epIdx < 0 || epIdx >= this.engine.Manifest.Episodes.Count)
            {
                return null;
            }

            EpisodeManifest episodeManifest = this.engine.Manifest.Episodes[epIdx];

            int chapIdx = LoadedSaveData.ChapterId - 1;
            if (chapIdx < 0 || chapIdx >= episodeManifest.Chapters.Count)
            {
                return null;
            }
            return episodeManifest.Chapters[chapIdx];
        }

        /// <summary>
        /// Steps in order: load the manifest, set screen orientation from its resolution, list
        /// missing files for this chapter and later ones, download them, load the canvas, then
        /// start the version-1 engine. Any failed step yields "failed".
        /// </summary>
        IEnumerator _DownloadAssetAndStart()
        {
            // マニフェスト取得
            var co = new CoroutineWithData(this, this.LoadManifest());
            yield return co.Coroutine;
            if (!co.IsSuccess)
            {
                yield return "failed";
                yield break;
            }

            List<AssetManifest> assets = new List<AssetManifest>();
            List<AssetManifest> allOtherAssets = new List<AssetManifest>();
            var result = true;
            var chapterManifest = GetChapterManifest();

            // スクリプトをダウンロード
            if (chapterManifest != null)
            {
                // 画面向き設定
                if (engine.Manifest.Resolution != null)
                {
                    // A portrait resolution locks portrait. Equal width and height fall into the
                    // landscape branch.
                    if (engine.Manifest.Resolution.width < engine.Manifest.Resolution.height)
                    {
                        GameManager.FixPortrait();
                    }
                    else
                    {
                        GameManager.FixLandScape();
                    }
                }
                try
                {
                    // A file counts as present when its hash-named file exists in the package
                    // folder of the loaded manifest. Only missing files are queued, and
                    // later-chapter assets go into a separate list so they can be size-limited.
                    foreach (var asset in this.GetAllOtherAssets())
                    {
                        if (!File.Exists(ToDramaAssetPath(asset.Hash)))
                        {
                            allOtherAssets.Add(asset);
                        }
                    }
                    foreach (var asset in chapterManifest.Assets)
                    {
                        if (!File.Exists(ToDramaAssetPath(asset.Hash)))
                        {
                            assets.Add(asset);
                        }
                    }
                }
                catch (Exception)
                {
                    // マニフェスト不整合, 不正値などの場合
                    result = false;
                }
            }
            else
            {
                // With no chapter at the saved position, nothing is downloaded and the caller's
                // retry modal appears.
                result = false;
            }
            if (!result)
            {
                yield return "failed";
                yield break;
            }

            // アセットをダウンロード
            if (assets.Count > 0)
            {
                // Downloads run only when the current chapter is missing files. Later-chapter
                // assets are never fetched on their own, only alongside these.
                float startTime = Time.realtimeSinceStartup;
                co = new CoroutineWithData(this, this.DownloadAssetManifests(assets, allOtherAssets));
                yield return co.Coroutine;
                if (!co.IsSuccess)
                {
                    yield return "failed";
                    yield break;
                }

                // Elapsed real time in whole milliseconds. For example, 2.3456 seconds becomes
                // 2345.
                float milliseconds = Mathf.Floor((Time.realtimeSinceStartup - startTime) * 1000);
                AnalyticsHelper.PushData(new AssetDownloadAnalyticsData
                {
                    drama_id = LoadedSaveData.DramaId,
                    episode_id = LoadedSaveData.EpisodeId,
                    chapter_id = LoadedSaveData.ChapterId,
                    asset_num = assets.Count,
                    ms = milliseconds,
                }, false);
            }

            // Load CommandCanvas
            if (CanvasManager.Load(chapterManifest.Canvas))
            {
                // The chapter starts only after the canvas loads, the chapter path resolves to an
                // asset, and the manifest engine version parses as 1. Every other outcome reaches
                // the final "failed".
                AssetManifest chapterAsset = this.Engine.Manifest.GetAsset(chapterManifest.Path);
                // Load Chapter
                if (chapterAsset != null && int.Parse(engine.Manifest.Engine.Version) == 1)
                {
                    co = new CoroutineWithData(this, StartGameV1(chapterAsset));
                    yield return co.Coroutine;
                    if (!co.IsSuccess)
                    {
                        yield return "failed";
                        yield break;
                    }
                    // Yielding null and then breaking is the success signal. Only the "failed"
                    // yields mark failure.
                    yield return null;
                    yield break;
                }
            }

            yield return "failed";
        }

        IEnumerator StartInEditorWithScript(string script, string hash)
        {
            // Load Chapter
            StartGameV1(script, hash);

            // The thread is created before the first yield, and the hash "Editor" becomes the
            // thread object's name.
            yield return null;
        }

        IEnumerator StartInEditorMode(string manifest, Action<string> OnError = null)
        {
            try
            {
                // Parse errors are swallowed. Any value already in engine.Manifest stays, and when
                // there is none the chapter lookup below returns null and Stop tears the session
                // down.
                engine.Manifest = XmlUtil.DeserializeXml<QuavoToManifest>(manifest);
            }
            catch (System.Exception)
            {
            }

            ChapterManifest chapterManifest = GetChapterManifest();
            if (chapterManifest == null)
            {
                this.Stop();
                yield return "failed";
                yield break;
            }

            // Load Canvas
            CanvasManager.Load(chapterManifest.Canvas);

            // Load Chapter
            AssetManifest chapterAsset = this.Engine.Manifest.GetAsset(chapterManifest.Path);
            if (chapterAsset != null)
            {
                // Reads the chapter text through ResourcesProvider by asset path and starts the
                // thread synchronously.
                StartGameV1(ResourcesProvider.LoadText(chapterAsset.Path), chapterAsset.Hash);
                yield return null;
                yield break;
            }

            yield return "failed";
        }

        IEnumerator LoadManifest()
        {
            bool isSuccess = true;
            // Manifest info is looked up by the save's Serial. When it is missing,
            // RequestArchivedManifest is called and the lookup is tried once more after a
            // successful reply.
            var data = LoadedDramaData.GetManifestData(LoadedSaveData.Serial);
            // APIからマニフェストURL取得
            if (data == null)
            {
                bool isRequesting = true;
                isSuccess = true;
                SingletonMonoBehaviour<ApiManager>.Instance.RequestArchivedManifest(LoadedDramaData.DramaId, LoadedSaveData.Serial, () =>
                {
                    isRequesting = false;
                    isSuccess = true;
                }, () =>
                {
                    isRequesting = false;
                    isSuccess = false;
                });
                while (isRequesting)
                {
                    yield return null;
                }
                if (isSuccess)
                {
                    data = LoadedDramaData.GetManifestData(LoadedSaveData.Serial);
                }
                else
                {
                    yield return "failed";
                    yield break;
                }
            }

            // ファイル取得
            string manifestPath = GetDramaManifestPath(LoadedDramaData.PackageName, data.hash);

            //　マニフェストからマイドラアセットを読み込む
            bool isDownloading = true;
            // The cached manifest file is named by its hash inside the package's manifest folder.
            // An existing file is reused without downloading, and a new download gets up to 5
            // retries.
            isSuccess = true;
            if (!File.Exists(manifestPath))
            {
                var cond = new Dictionary<string, object>{
                    { "s3_encryption_key", data.encryption_key },
                    { "encryption_key", data.encryption_key },
                    { "retry", 5 }
                };

                SingletonMonoBehaviour<DownloadManager>.Instance.DownloadAsset(data.url, manifestPath, cond,() =>
                {
                    isDownloading = false;
                }, () =>
                {

                    isSuccess = false;
                    isDownloading = false;
                }, null);

            }
            else
            {
                isDownloading = false;
            }

            while (isDownloading)
            {
                yield return null;
            }

            if (isSuccess)
            {
                var result = true;
                try
                {
                    // Without a debug override, the cached bytes are decrypted with AES-256 using
                    // Crypt.MasterKey and the manifest's key, then stripped of a BOM before XML
                    // parsing. With an override, the plain-text override file is read instead.
                    byte[] compressed = File.ReadAllBytes(manifestPath);
                    string xmlText = "";

                    if (SingletonMonoBehaviour<DebugManager>.Instance.IsOverridable(LoadedDramaData.PackageName, "manifest.xml") )
                    {
                        xmlText = File.ReadAllText(SingletonMonoBehaviour<DebugManager>.Instance.getOverridablePath(LoadedDramaData.PackageName, "manifest.xml"));
                    }else {
                        var decompressData = Crypt.DecryptAES(compressed, Crypt.MasterKey, data.encryption_key, Crypt.CRYPT_TYPE.AES_256);
                        xmlText = FileUtil.GetTextWithoutBOM(decompressData);   // BOM無しエンコードに修正しています
                        // 展開した解凍データを保存(overridable)
                        if (SingletonMonoBehaviour<DebugManager>.Instance.ExportCurrentDrama)
                        {
                            // Export mode writes the decrypted XML to the override location,
                            // creating its folder first.
                            string overrideFile = SingletonMonoBehaviour<DebugManager>.Instance.getOverridablePath(LoadedDramaData.PackageName, "manifest.xml");
                            FileUtil.CreateDirectoryIfNotExist(overrideFile);
                            File.WriteAllText(overrideFile, xmlText);
                        }
                    }

                    engine.Manifest = XmlUtil.DeserializeXml<QuavoToManifest>(xmlText);
                }
                catch (System.Exception)
                {
                    // Any read, decrypt or parse error deletes the cached file, so the next retry
                    // downloads it again instead of failing on the same bytes.
                    result = false;
                    SingletonMonoBehaviour<FileIOManager>.Instance.Delete(manifestPath);
                }

                if (result)
                {
                    yield return null;
                }
                else
                {
                    yield return "failed";
                }
            }
            else
            {
                yield return "failed";
            }
        }

        IEnumerator DownloadAssetManifests(List<AssetManifest> assetList, List<AssetManifest> allOtherAssets)
        {
            // Asks the API for download info on every needed hash at once. The set removes hashes
            // shared by both lists, and the call fails if the reply does not hold exactly one
            // entry per requested hash.
            SingletonMonoBehaviour<GameUIManager>.Instance.Loading.Progress(0f);

            HashSet<string> hashList = new HashSet<string>();
            foreach (var asset in assetList)
            {
                hashList.Add(asset.Hash);
            }
            foreach (var asset in  allOtherAssets)
            {
                hashList.Add(asset.Hash);
            }

            bool isRequesting = true;
            bool isSuccess = false;
            var dramaId = LoadedDramaData.DramaId;
            var packageName = LoadedDramaData.PackageName;
            SingletonMonoBehaviour<ApiManager>.Instance.RequestDramaResource(dramaId, packageName, hashList.ToList(), () =>
            {
                isSuccess = true;
                isRequesting = false;
            }, () =>
            {
                isRequesting = false;
            });

            while (isRequesting)
            {
                yield return null;
            }

            if (!isSuccess)
            {
                yield return "failed";
                yield break;
            }

            if (SingletonMonoBehaviour<MasterDataManager>.Instance.DramaResourceResponseData.resources.Count != hashList.Count)
            {
                yield return "failed";
                yield break;
            }

            var dictionary = SingletonMonoBehaviour<MasterDataManager>.Instance.DramaResourceResponseData.resources;
            int kb = 0;
            int totalKb = 0;
            int cnt = 0;
            int total = 0;

            // キャッシュ容量制限, 端末容量制限を考慮
            var DOWNLOAD_LIMIT = SingletonMonoBehaviour<MasterDataManager>.Instance.GetIntConstant("download_limit", 0);
            // download_limit defaults to 0 and required_free_buffer to 1 when the constants are
            // missing. Both are compared with the kilobyte totals divided by 1024.
            var freeSpaceRemain = DeviceUtil.GetAvailableSpace() - SingletonMonoBehaviour<MasterDataManager>.Instance.GetIntConstant("required_free_buffer", 1);
            var resources = new List<DramaResourceMasterData>();

            // Current-chapter assets are always included, whatever their size. Each used entry is
            // removed from the shared response dictionary, so a hash cannot be counted twice.
            foreach (var asset in assetList)
            {
                if (dictionary.ContainsKey(asset.Hash))
                {
                    var resource = dictionary[asset.Hash];
                    resources.Add(resource);
                    totalKb += resource.Kb;
                    dictionary.Remove(asset.Hash);
                    total++;
                }
            }

            foreach (var asset in allOtherAssets)
            {
                if (dictionary.ContainsKey(asset.Hash))
                {
                    var resource = dictionary[asset.Hash];
                    // A later-chapter asset is added only while the running total still fits. For
                    // example, with 3000 KB counted and a 2000 KB asset, 5000 / 1024 is 4 by
                    // integer division; the asset is included if the limit and the free space both
                    // exceed 4. With the default limit of 0 nothing is added.
                    if ((totalKb + resource.Kb) / 1024 < DOWNLOAD_LIMIT
                        && (totalKb + resource.Kb) / 1024 < freeSpaceRemain)
                    {
                        resources.Add(resource);
                        totalKb += resource.Kb;
                        dictionary.Remove(asset.Hash);
                        total++;
                    }
                }
            }

            // When even the required total exceeds the free space, the user must confirm a
            // warning. After the confirmation the download still goes ahead.
            if (totalKb / 1024 > freeSpaceRemain)
            {
                bool isConfirmNotEnoughMessage = false;
                SingletonMonoBehaviour<GameUIManager>.Instance.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("NOT_ENOUGH_AVAILABLE_SPACE"), "", () =>
                {
                    isConfirmNotEnoughMessage = true;
                }, null, true);
                while (!isConfirmNotEnoughMessage)
                {
                    yield return null;
                }
            }

            // Every download is started without waiting for the previous one, with the S3 key and
            // up to 3 retries. Files land under the drama's package folder by hash.
            foreach (var resource in resources)
            {
                var path = ToDramaAssetPath(resource.Hash, LoadedDramaData.PackageName);
                var cond = new Dictionary<string, object>
                {
                    {"s3_encryption_key", resource.EncryptionKey},
                    {"retry", 3},
                };
                SingletonMonoBehaviour<DownloadManager>.Instance.DownloadAsset(resource.Url, path, cond, () =>
                {
                    cnt++;
                    kb += resource.Kb;
                    // Progress is weighted by size. For example, 512 of 2048 KB reports 0.25, and
                    // DataProgress shows the same kilobyte numbers.
                    float p = (float)kb / totalKb;
                    SingletonMonoBehaviour<GameUIManager>.Instance.Loading.DataProgress(kb, totalKb);
                    SingletonMonoBehaviour<GameUIManager>.Instance.Loading.Progress(p);

                }, ()=>{
                    isSuccess = false;
                }, null);
            }

            // Ends when all counted resources finish or when any failure callback clears
            // isSuccess. Downloads already started are not cancelled here.
            while (!(total == cnt) && isSuccess)
            {
                yield return null;
            }
            if (!isSuccess)
            {
                yield return "failed";
                yield break;
            }

            SingletonMonoBehaviour<GameUIManager>.Instance.Loading.Progress(1f);
            yield return null;
        }

        #endregion

        #region In game method

        /// <summary>
        /// 指定したコードにコマンド実行することを予約
        /// </summary>
        /// <param name="commandId"></param>
        public void JumpCommand(int commandId)
        {
            // Ignored when no thread is active, so a jump requested between chapters is lost.
            if (this.ActiveThread != null)
            {
                this.ActiveThread.Jump(commandId);
            }
            return;
        }

        /// <summary>
        /// 背景と立ち絵を初期化し、スクリーンをフェードインする
        /// </summary>
        /// <returns></returns>
        IEnumerator FadeAnimation()
        {
            // Without GameUIManager or its fade screen, this returns before activeThread.Run, so
            // the thread is not started from here.
            if (!SingletonMonoBehaviour<GameUIManager>.IsInstantiated() || SingletonMonoBehaviour<GameUIManager>.Instance.FadeScreen == null)
            {
                yield return null;
                yield break;
            }

            // ローディング画面を隠す
            if (SingletonMonoBehaviour<GameUIManager>.Instance.Loading != null)
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.Loading.Hide();
            }
            yield return SingletonMonoBehaviour<GameUIManager>.Instance.FadeScreen.FadeTask(FadeScreenUI.FADE_TYPE.OUT, 0.5f, FadeScreenUI.FADE_COLOR.BLACK);

            // CommandActionスクリプトのロードが終わるまで待機
            float duration = 0;
            // Waits for the script to be ready for at most maxFadeDuration seconds, which is about
            // 300 frames at 60 fps. After that the fade-in runs even if the thread is not ready.
            while (!this.activeThread.IsReadyToPlay)
            {
                if (duration > maxFadeDuration)
                {
                    break;
                }
                duration += Time.deltaTime;
                yield return null;
            }

            // フェードイン
            yield return SingletonMonoBehaviour<GameUIManager>.Instance.FadeScreen.FadeTask(FadeScreenUI.FADE_TYPE.IN, 0.5f, FadeScreenUI.FADE_COLOR.BLACK);

            // Ad. is hehind the fade-in.
            bool isAdClosed = false;
            // Returning players get the "start" ad. On first play the "launch" ad shows only if
            // PlayerName is non-empty, and IsPlayed is then set and saved. The thread runs only
            // after the ad callback fires or when no ad is shown.
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsPlayed)
            {
                SingletonMonoBehaviour<AdManager>.Instance.ShowAdData("start", () =>
                {
                    isAdClosed = true;
                });
            }
            else
            {
                if (!String.IsNullOrEmpty(SingletonMonoBehaviour<GameManager>.Instance.PlayerName))
                {
                    SingletonMonoBehaviour<AdManager>.Instance.ShowAdData("launch", () =>
                    {
                        isAdClosed = true;
                    });
                }
                else
                {
                    isAdClosed = true;
                }
                SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsPlayed = true;
                SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
            }

            while (!isAdClosed)
            {
                yield return null;
            }
            // 広告見てから再生。
            activeThread.Run();
        }

        /// <summary>
        /// ストーリーが終了したかどうか取得する
        /// </summary>
        /// <returns></returns>
        private bool IsEndEpisode()
        {
            // Unlike the positional lookups, this one matches the episode by EpisodeId and looks
            // for a chapter whose id is ChapterId plus 1. At chapter 3 of chapters 1 to 3 it
            // returns true, and it also returns true when the episode id is not found.
            foreach (var ep in engine.Manifest.Episodes)
            {
                if (ep.EpisodeId == LoadedSaveData.StoryId)
                {
                    foreach (var ch in ep.Chapters)
                    {
                        if (ch.ChapterId == LoadedSaveData.ChapterId + 1)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// ゲームを停止
        /// </summary>
        public void Stop()
        {
            // Unity's object test is false for both a null reference and a destroyed thread.
            // Either way, InitAllGameObjects still resets the scene and clears the engine.
            if (this.ActiveThread)
            {
                Destroy(this.ActiveThread.gameObject);
                this.activeThread = null;
            }
            SingletonMonoBehaviour<GameManager>.Instance.InitAllGameObjects();
        }

        /// <summary>
        /// チャプター終了
        /// </summary>
        /// <returns></returns>
        public void EndChapter()
        {
            // コマンド終了
            if (this.ActiveThread != null)
            {
                // The thread goes first, so a second EndChapter call from a failure callback skips
                // this block and only repeats the end handling below.
                Destroy(this.ActiveThread.gameObject);
                this.activeThread = null;
            }

            // 中断処理
            if (EditorInteractManager.IsInEditorMode())
            {
                // In the editor, the finish is reported and the session stops. No point is written
                // and no server request is made.
                EditorInteractManager.OnDramaFinish();
                this.Stop();
                return;
            }

            // Writes Point as the finished chapter before any request. Then one of three branches
            // runs: prologue end, episode end, or mid-episode chapter end.
            ReachChapterEnd();

            string message = "";
            if (IsEndEpisode())
            {
                // プロローグだった場合、整理券は消費しない
                if (LoadedDramaData.PrologueEpisodeId == LoadedSaveData.EpisodeId
                    && LoadedDramaData.EpisodeList.Count > 1)
                {
                    // Taken only when the prologue ends and the drama has other episodes. The
                    // story end is sent, then a user story reset. Afterwards the episode-select
                    // modal opens if any episode has EpisodeTypeId 1, and the player returns home
                    // otherwise.
                    SingletonMonoBehaviour<ApiManager>.Instance.RequestStoryEnd(LoadedSaveData, () =>
                    {
                        // make revert to 1st episode.
                        SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStoryReset(LoadedSaveData, () =>
                        {
                            message = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PROLOGUE_END_MESSAGE");
                            SingletonMonoBehaviour<GameUIManager>.Instance.ShowMessageModal(message, "", () =>
                            {
                                if (LoadedDramaData.EpisodeList.Any(ep => ep.EpisodeTypeId == 1))
                                {
                                    GameUIManager.ShowModal(ModalName.MODAL_EPISODE_SELECT, null, _ =>
                                    {
                                    }, true);
                                }
                                else
                                {
                                    SingletonMonoBehaviour<GameManager>.Instance.BackToHome();
                                }
                            }, null, true);
                        }, () =>
                        {
                            // When the reset request fails, the prologue message is skipped but
                            // the same episode-select or home choice is still made.
                            if (LoadedDramaData.EpisodeList.Any(ep => ep.EpisodeTypeId == 1))
                            {
                                GameUIManager.ShowModal(ModalName.MODAL_EPISODE_SELECT, null, _ =>
                                {
                                }, true);
                            }
                            else
                            {
                                SingletonMonoBehaviour<GameManager>.Instance.BackToHome();
                            }
                        });
                    }, () =>
                    {
                        // 失敗したときはフリーズするのでエピソードを終了する
                        this.EndChapter();
                    });
                }
                else
                {
                    // エピソードが終わっていたら、一旦スクリーンをタップできないようにして、ローディングを表示。
                    GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                    // エピソード終了を通知
                    SingletonMonoBehaviour<ApiManager>.Instance.RequestStoryEnd(LoadedSaveData, () =>
                    {
                        // Last chapter of a regular episode. After the story-end reply, the review
                        // modal opens first when ModalReview allows it, and the game-end modal
                        // opens once that closes; otherwise the game-end modal opens directly.
                        if (loading != null)
                        {
                            loading.Hide();
                        }

                        if (ModalReview.IsOpenPopup())
                        {
                            GameUIManager.ShowModal(ModalName.MODAL_REVIEW, null, _ =>
                            {
                                ModalGameEnd.Show();
                            }, true);
                        }
                        else
                        {
                            ModalGameEnd.Show();
                        }
                    }, () =>
                    {
                        if (loading != null)
                        {
                            loading.Hide();
                        }
                        // 失敗したときはフリーズするのでエピソードを終了する
                        this.EndChapter();
                    });
                }
            }
            else
            {
                // More chapters remain in this episode. Audio fades out and the loading overlay
                // blocks input until the story-end reply.
                AudioManager.StopAll(0.5f);

                // チャプターが終わったら、一旦スクリーンをタップできないようにして、ローディングを表示。
                GNUIBase loading = GlobalSceneManager.ShowLoading(true);

                // チャプター終了(エピソード途中で終了)を通知
                SingletonMonoBehaviour<ApiManager>.Instance.RequestStoryEnd(LoadedSaveData, () =>
                {
                    if (loading != null)
                    {
                        loading.Hide();
                    }

                    var dmd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(LoadedSaveData.DramaId);
                    var emd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetEpisodeMasterData(LoadedSaveData.EpisodeId);
                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        {"DramaMasterData", dmd},
                        {"EpisodeMasterData", emd}
                    };

                    // 途中でチャプター終了
                    if (LoadedSaveData.ChapterId < emd.ChapterNum)
                    {
                        // The chapter-end modal opens when the save's chapter is below the episode
                        // master's ChapterNum. Otherwise the chapter-start modal opens.
                        GlobalSceneManager.ShowModal<ModalChapterEnd>(
                            ModalName.MODAL_CHAPTER_END,
                            data,
                            null,
                            true);
                    }
                    else
                    {
                        GlobalSceneManager.ShowModal<ModalChapterStart>(
                            ModalName.MODAL_CHAPTER_START,
                            data,
                            null,
                            true);
                    }
                }, () =>
                {
                    if (loading != null)
                    {
                        loading.Hide();
                    }
                    // 失敗したときはフリーズするのでエピソードを終了する
                    this.EndChapter();
                });
            }
        }

        public void RequestSaveData(Action cbSuccess = null, Action cbFailed = null)
        {
            // Sends both save records and forwards the outcome to the optional callbacks. A null
            // callback is skipped.
            SingletonMonoBehaviour<ApiManager>.Instance.RequestSaveUserData(LoadedSaveData,LoadedDramaSaveData, () =>
            {
                cbSuccess?.Invoke();
            }, () =>
            {
                cbFailed?.Invoke();
            });
        }


        /// <summary>
        /// ゲーム終了
        /// </summary>
        public void EndGame(Action onFinish = null)
        {
            // Stops BGM first. In the editor, it only stops the session.
            SingletonMonoBehaviour<SoundManager>.Instance.StopBgm(0.3f);

            // 中断処理
            if (EditorInteractManager.IsInEditorMode())
            {
                this.Stop();
                return;
            }

            // SaveData
            if (ExistsSaveData(LoadedDramaData.DramaId, LoadedSaveData.EpisodeId, LoadedSaveData.SaveSlot))
            {
                GNUIBase loading = GlobalSceneManager.ShowLoading(true);

                // Uploads only when a readable local save exists. It is marked dirty first, and
                // success and failure both continue to OnSavedGameAfterEnd.
                LoadedSaveData.IsDirty = true;
                SingletonMonoBehaviour<ApiManager>.Instance.RequestSaveUserData(LoadedSaveData, LoadedDramaSaveData, () =>
                {
                    loading.Hide();
                    OnSavedGameAfterEnd(onFinish);
                }, () =>
                {
                    loading.Hide();
                    OnSavedGameAfterEnd(onFinish);
                });
            }
            else
            {
                OnSavedGameAfterEnd(onFinish);
            }
        }

        private void OnSavedGameAfterEnd(Action onFinish = null)
        {
            // 中断処理
            if (EditorInteractManager.IsInEditorMode())
            {
                this.Stop();
                return;
            }
            // Clears the scene, drops the in-game flag, deactivates the game UI, and passes the
            // drama id to PutTopToQuavoTo. onFinish runs last, so BackToHome loads the main scene
            // only after this teardown.
            InitAllGameObjects();
            SetOutGameFlg();
            if (SingletonMonoBehaviour<GameUIManager>.IsInstantiated())
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.Activate(false);
            }
            SingletonMonoBehaviour<MasterDataManager>.Instance.PutTopToQuavoTo(LoadedSaveData.DramaId);

            if (null != onFinish)
            {
                onFinish();
            }
        }

        /// <summary>
        /// ホームに戻る
        /// </summary>
        public void BackToHome()
        {
            this.EndGame(() =>
            {
                GlobalSceneManager.LoadMainScene(() =>
                {
                });
            });
        }

        #endregion

        #region In game state

        /// <summary>
        /// GameObjectをすべて初期化
        /// </summary>
        public void InitAllGameObjects()
        {
            // Scene state is reset and applied to the engine before Clear nulls the engine, so
            // this order has to be kept. Afterwards the shared texture and audio caches are
            // dropped and unused assets unloaded.
            SceneStateManager.ResetState();
            SceneStateManager.ApplyState(this.engine);
            SceneStateManager.Init();
            AudioManager.StopAll(0.5f);

            SingletonMonoBehaviour<GameManager>.Instance.Clear();
            if (SingletonMonoBehaviour<GameUIManager>.IsInstantiated())
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.Clear();
            }
            if (SingletonMonoBehaviour<UIManager>.IsInstantiated())
            {
                SingletonMonoBehaviour<UIManager>.Instance.ResumeActiveWindow();
            }

            SharedResources<Texture2D>.ClearAll();
            SharedResources<AudioClip>.ClearAll();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// 一時停止する
        /// </summary>
        public void Pause()
        {
            // Has no effect without an active thread.
            if (this.ActiveThread != null)
            {
                this.ActiveThread.Pause();
            }
        }

        /// <summary>
        /// 次のコマンドへ進む
        /// </summary>
        public void Next()
        {
            // A manual advance first stops auto mode, so tapping Next always leaves auto play.
            if (this.ActiveThread != null)
            {
                this.ActiveThread.StopAuto();
                this.ActiveThread.Next();
            }
        }

        /// <summary>
        /// AUTOモード停止
        /// </summary>
        public void AutoStop()
        {
            if (this.ActiveThread != null)
            {
                this.ActiveThread.StopAuto();
            }

            // Unity's object test skips the event when the UI singleton is missing or destroyed.
            // The thread's auto mode is stopped either way.
            if (SingletonMonoBehaviour<GameUIManager>.Instance)
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerateStops.Invoke();
            }
        }

        public void Auto()
        {
            if (SingletonMonoBehaviour<GameUIManager>.Instance)
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerate.Invoke();
            }
            if (this.ActiveThread != null)
            {
                // Uses StartAutoDebug, while AutoNormal passes the per-character and minimum waits
                // to StartAuto.
                this.ActiveThread.StartAutoDebug();
            }
        }

        /// <summary>
        /// Initial auto-play waits, which equal SetAutoSpeed(0.5). StartGame overwrites them from
        /// the stored user setting.
        /// </summary>
        public float AutoModeWaitMin = 2f;
        public float AutoModeWaitPerChar = 0.03f;
        public void SetAutoSpeed(float percent)
        {
            SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.AutoDialogSpeed = percent;
            // Maps percent 0 to 1 onto slower-to-faster waits: 0 gives 3 s minimum and 0.05 s per
            // character, 1 gives 1 s and 0.01 s, 0.5 gives 2 s and 0.03 s. Lerp clamps the factor,
            // but the unclamped percent is what gets stored.
            SingletonMonoBehaviour<GameManager>.Instance.AutoModeWaitMin = Mathf.Lerp(3f, 1f, percent);
            SingletonMonoBehaviour<GameManager>.Instance.AutoModeWaitPerChar = Mathf.Lerp(0.05f, 0.01f, percent);
        }

        public float GetAutoModeSpeed()
        {
            // Reverses SetAutoSpeed by averaging both positions. Waits of 2 s and 0.03 s each map
            // to 0.5, giving 0.5.
            var minPer = Mathf.InverseLerp(3f, 1f, SingletonMonoBehaviour<GameManager>.Instance.AutoModeWaitMin);
            var charPer = Mathf.InverseLerp(0.05f, 0.01f, SingletonMonoBehaviour<GameManager>.Instance.AutoModeWaitPerChar);
            return (minPer + charPer) / 2f;
        }

        /// <summary>
        /// AUTOモード開始
        /// </summary>
        public void AutoNormal()
        {
            if (SingletonMonoBehaviour<GameUIManager>.Instance)
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerate.Invoke();
            }
            if (this.ActiveThread != null)
            {
                this.ActiveThread.StartAuto(this.AutoModeWaitPerChar, this.AutoModeWaitMin);
            }
        }

        public void UpdateRemoteUserData()
        {
            if (!EditorInteractManager.IsInEditorMode())
            {
                // Upload with no callbacks, so its outcome is not seen here. Skipped in editor
                // mode.
                SingletonMonoBehaviour<ApiManager>.Instance.RequestSaveUserData(LoadedSaveData, LoadedDramaSaveData, null, null);
            }
        }
        #endregion

        void ReachChapterEnd()
        {
            // After a finished chapter Point equals ChapterId; for example, finishing chapter 3
            // writes Point 3. ResponseSaveData uses ChapterId minus 1 for a chapter still in
            // progress.
            LoadedSaveData.Point = LoadedSaveData.ChapterId;
            WriteData(LoadedSaveData);
        }

        /// <summary>
        /// Builds the backlog text from the save's history ids. It returns null when there is no
        /// save, no history, or no thread with commands.
        /// </summary>
        public string GetHistoryLog()
        {
            if (this.LoadedSaveData == null)
            {
                return null;
            }

            List<int> historyData = LoadedSaveData.HistoryTextIDs;
            if (historyData == null)
            {
                return null;
            }

            if (this.ActiveThread == null || this.ActiveThread.Commands == null)
            {
                return null;
            }

            var contentCommands = new Dictionary<int, ContentCommand>();
            foreach (var command in this.ActiveThread.Commands)
            {
                if (command.GetType() == typeof(ContentCommand))
                {
                    contentCommands[command.Id] = command as ContentCommand;
                }
            }

            string log = "";
            // Follows history order, so a repeated id appears again. Each line is "name: text", or
            // just the text when the nickname is empty, ends with a newline, and uses exact
            // ContentCommand matches only. Ids with no match add nothing.
            foreach (var id in historyData)
            {
                foreach (var command in this.ActiveThread.Commands)
                {
                    if (command.Id == id && command.GetType() == typeof(ContentCommand))
                    {
                        var contentCommand = command as ContentCommand;
                        var name = string.IsNullOrEmpty(contentCommand.NickName) ? "" : ReplacePlayerName(contentCommand.NickName) +  ": ";
                        name += ReplacePlayerName(contentCommand.Text);
                        log += name + "\n";
                    }
                }
            }

            return log;
        }


        public bool IsPortrait
        {
            get
            {
                // Uses the fallback from getOrientation, so a device lying flat is judged by
                // screen aspect.
                var orientation = this.getOrientation();
                if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown)
                {
                    return true;
                }
                return false;
            }
        }

        private DeviceOrientation getOrientation()
        {
            var value = Input.deviceOrientation;

            // Unknown, FaceUp and FaceDown carry no screen direction, so the screen size decides.
            // A taller screen counts as Portrait; a square or wider one counts as LandscapeLeft.
            if (value == DeviceOrientation.Unknown || value == DeviceOrientation.FaceDown || value == DeviceOrientation.FaceUp)
            {
                if (Screen.width < Screen.height)
                {
                    value = DeviceOrientation.Portrait;
                }
                else
                {
                    value = DeviceOrientation.LandscapeLeft;
                }
            }

            return value;
        }

        public static string ReplacePlayerName(string text)
        {
            // Both tokens end up as the player name because "[name]" is first turned into
            // "[namae]". In editor mode, "Hi [name]" becomes "Hi <Player>". Null text returns
            // null, and an empty name removes the token.
            return text?.Replace("[name]", "[namae]").Replace("[namae]", SingletonMonoBehaviour<GameManager>.Instance.PlayerName);
        }

        public static void FixLandScape()
        {
            // Sets the landscape direction and then allows rotation only between the two landscape
            // sides.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToLandscapeLeft = true;
        }

        public static void FixPortrait()
        {
            // Portrait counterpart of FixLandScape: only the two portrait sides may rotate.
            Screen.orientation = ScreenOrientation.Portrait;
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToLandscapeLeft = false;
        }

        /// <summary>
        /// ゲームシーン開始時用のConfigure
        /// </summary>
        public static void ConfigurePrefabs()
        {
            Debug.Log("GameManager.ConfigurePrefabs");
            // The language code stays empty when MasterDataManager has no current language. The
            // application identifier is always passed.
            string lang = "";
            var masterData = SingletonMonoBehaviour<MasterDataManager>.Instance.CurrentLanguage;
            if (masterData != null)
            {
                lang = masterData.isoName;
            }
            PrefabManager.ConfigurePrefabs(StandaloneConfigAsset.ApplicationIdentifier, lang);
        }

        #region File Management
        public static string BackupPath()
        {
            return FileUtil.CombinePath(FileIOManager.PersistentDataPath, USER_SAVE_DATA_ROOT, USER_SAVE_BACKUP_DIRECTORY);
        }

        /// <summary>
        /// Chapter and slot are the last two segments under the drama and episode folders. For
        /// example, drama 5, episode 2, chapter 3, slot 1 gives data/bk/5/2/3/1.
        /// </summary>
        public static string ToBackupPath(int dramaId, int episodeId, int chapterId, int slot)
        {
            // 保存場所はslot別に保存してslotに依存させず取得を可能にする
            return FileUtil.CombinePath(ToBackupDirectory(dramaId, episodeId), chapterId.ToString(), slot.ToString());
        }

        public static string ToBackupDirectory(int dramaId, int episodeId)
        {
            return FileUtil.CombinePath(BackupPath(), dramaId.ToString(), episodeId.ToString());
        }

        public static string SaveDataPath()
        {
            return FileUtil.CombinePath(FileIOManager.PersistentDataPath, USER_SAVE_DATA_ROOT, USER_EPISODE_SAVE_DATA_DIRECTORY);
        }

        /// <summary>
        /// An episode save file per drama, episode and slot, for example data/ep/5/2/1.
        /// </summary>
        public static string ToSaveDataPath(int dramaId,int episodeId, int slot)
        {
            // 保存場所はslot別に保存してslotに依存させず取得を可能にする
            return FileUtil.CombinePath(SaveDataPath(), dramaId.ToString(), episodeId.ToString(), slot.ToString());
        }

        public static string DramaSaveDataPath()
        {
            return FileUtil.CombinePath(FileIOManager.PersistentDataPath, USER_SAVE_DATA_ROOT, USER_DRAMA_SAVE_DATA_DIRECTORY);
        }

        /// <summary>
        /// One file per drama under data/dm, holding data such as the nickname.
        /// </summary>
        public static string ToDramaSaveDataPath(int dramaId)
        {
            return FileUtil.CombinePath(DramaSaveDataPath(), dramaId.ToString());
        }

        public bool ExistsBackupData(int dramaId, int episodeId, int chapterId, int slot = DEFAULT_SAVE_SLOT)
        {
            // Counts as existing only when the file reads successfully, not merely when it is
            // present.
            UserSaveData data = new UserSaveData(ToBackupPath(dramaId, episodeId,chapterId, slot));
            if (this.ReadData(data))
            {
                return true;
            }
            return false;
        }

        public void WriteBackupData(UserSaveData data)
        {
            SingletonMonoBehaviour<FileIOManager>.Instance.WriteBinary(ToBackupPath(data.DramaId, data.EpisodeId, data.ChapterId, data.SaveSlot), data.Write);
        }

        public bool CopyBackupToSaveIfExists(int dramaId, int episodeId, int chapterId, int slot = DEFAULT_SAVE_SLOT)
        {
            UserSaveData data = new UserSaveData(ToBackupPath(dramaId, episodeId, chapterId, slot));
            // Copies only when the backup's stored ids match every argument. The record is
            // retargeted to the save path and written there, and the backup file is left in place.
            if (this.ReadData(data) && data.DramaId == dramaId && data.EpisodeId == episodeId && data.ChapterId == chapterId && data.SaveSlot == slot)
            {
                data.Path = ToSaveDataPath(dramaId, episodeId, slot);
                WriteData(data);
                return true;
            }
            return false;
        }

        public void DeleteBackupData(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
        {
            string path = ToBackupDirectory(dramaId, episodeId);
            if (!Directory.Exists(path))
            {
                return;
            }
            // Removes each chapter folder under the episode's backup folder, then the episode
            // folder itself.
            foreach (var d in Directory.GetDirectories(path))
            {
                FileUtil.Delete(d);
            }
            Directory.Delete(path);
        }

        public void DeleteBackupData(int dramaId, int episodeId, int chapterId, int slot = DEFAULT_SAVE_SLOT)
        {
            string path = ToBackupPath(dramaId,episodeId, chapterId, slot);
            // Removes one chapter's backup file for the given slot, if it exists.
            if (SingletonMonoBehaviour<FileIOManager>.Instance.Exists(path))
            {
                File.Delete(path);
            }
        }

        public bool WriteData(IBinaryIOItem data)
        {
            return SingletonMonoBehaviour<FileIOManager>.Instance.WriteBinary(data);
        }

        public bool ReadData(IBinaryIOItem data)
        {
            return SingletonMonoBehaviour<FileIOManager>.Instance.ReadBinary(data);
        }

        public bool ExistsSaveData(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
        {
            string path = ToSaveDataPath(dramaId, episodeId, slot);
            // True only when the file exists and can be read as a save record.
            if (SingletonMonoBehaviour<FileIOManager>.Instance.Exists(path))
            {
                UserSaveData data = new UserSaveData(path);
                return this.ReadData(data);
            }
            return false;
        }

        public UserDramaSaveData LoadDramaSaveData(int dramaId)
        {
            UserDramaSaveData data = new UserDramaSaveData(ToDramaSaveDataPath(dramaId));
            if (this.ReadData(data))
            {
                return data;
            }
            return null;
        }

        public UserDramaSaveData LoadDramaSaveDataCreateIfMissing(int dramaId)
        {
            // On a missing or unreadable file, returns a new record with only DramaId set. Nothing
            // is written until WriteData.
            UserDramaSaveData data = new UserDramaSaveData(ToDramaSaveDataPath(dramaId));
            if (!this.ReadData(data))
            {
                data.DramaId = dramaId;
            }
            return data;
        }

        // アカウント情報を消すときに
        public static void DeleteAllSaveData()
        {
            // Removes all three save trees: per-drama records, episode saves and backups.
            FileUtil.Delete(DramaSaveDataPath());
            FileUtil.Delete(SaveDataPath());
            FileUtil.Delete(BackupPath());
        }

        public void DeleteDramaSaveData(int dramaId)
        {
            string path = ToDramaSaveDataPath(dramaId);
            if (SingletonMonoBehaviour<FileIOManager>.Instance.Exists(path))
            {
                File.Delete(path);
            }
        }

        public UserSaveData LoadSaveData(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
        {
            UserSaveData data = new UserSaveData(ToSaveDataPath(dramaId,episodeId, slot));
            if (this.ReadData(data))
            {
                return data;
            }
            return null;
        }

        public UserSaveData LoadSaveDataCreateIfMissing(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
        {
            // On read failure, returns a record with only the drama, episode and slot set, bound
            // to that slot's path. Nothing reaches disk until WriteData.
            UserSaveData data = new UserSaveData(ToSaveDataPath(dramaId, episodeId, slot));
            if(!this.ReadData(data))
            {
                data.DramaId = dramaId;
                data.EpisodeId = episodeId;
                data.SaveSlot = slot;
            }

            return data;
        }

        public void DeleteSaveData(int dramaId, int episodeId, int slot = DEFAULT_SAVE_SLOT)
        {
            string path = ToSaveDataPath(dramaId, episodeId, slot);
            if (SingletonMonoBehaviour<FileIOManager>.Instance.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void SaveGame()
        {
            // Saves only for engine version 1. It stores the thread's current command and the
            // local time as "yyyy-MM-dd HH:mm:ss".
            if (int.Parse(this.Engine.Manifest.Engine.Version) == 1)
            {
                this.LoadedSaveData.CommandId = this.ActiveThread.CommandId;
                this.LoadedSaveData.LastPlayedAt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                this.WriteData(this.LoadedSaveData);
            }
        }

        public void SaveGame(int slot)
        {
            // SaveSlot is switched to the requested slot only while writing, then set back on the
            // in-memory record.
            int curSlot = LoadedSaveData.SaveSlot;
            this.SetSlot(slot);

            if (int.Parse(this.Engine.Manifest.Engine.Version) == 1)
            {
                this.LoadedSaveData.CommandId = this.ActiveThread.CommandId;
                this.LoadedSaveData.LastPlayedAt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                this.WriteData(this.LoadedSaveData);
            }
            this.SetSlot(curSlot);
        }

        public void SetSlot(int slot)
        {
            this.LoadedSaveData.SaveSlot = slot;
        }

        // 作品ごとのアセットフォルダ
        public static string ToDramaAssetPath(string fileName)
        {
            // Takes the package name from the loaded engine manifest, so a manifest must be
            // loaded. The two-argument overload takes the package name explicitly.
            return FileUtil.CombinePath(FileIOManager.TemporaryCachePath, DRAMA_ASSET_DIRECTORY, SingletonMonoBehaviour<GameManager>.Instance.Engine.Manifest.PackageName, fileName);
        }

        public static string ToDramaAssetPath(string fileName, string packageName)
        {
            return FileUtil.CombinePath(FileIOManager.TemporaryCachePath, DRAMA_ASSET_DIRECTORY, packageName, fileName);
        }

        public string GetDramaManifestPath(string packageName, string hash)
        {
            return FileUtil.CombinePath(FileIOManager.TemporaryCachePath, DRAMA_MANIFEST_DIRECTORY, packageName, hash);
        }

        public static bool ExistAssets(string packageName)
        {
           // Builds a path for the dummy file "tmp" and takes its directory, which is the
           // package's asset folder.
           return Directory.Exists(FileUtil.GetDirectoryPath(ToDramaAssetPath("tmp", packageName)));
        }

        public static void DeleteAssets(string packageName)
        {
             FileUtil.Delete(FileUtil.GetDirectoryPath(ToDramaAssetPath("tmp", packageName)));
        }

        #endregion

        #region Engine.v1

        /// <summary>
        /// 起動
        /// </summary>
        IEnumerator StartGameV1(AssetManifest asset)
        {
            // In export mode, each cached asset is copied to its override path unless an override
            // already exists. Then the overrides are refreshed, the script is loaded by asset
            // path, and the thread starts. Any exception yields "failed".
            bool result = true;
            try
            {
                if (SingletonMonoBehaviour<DebugManager>.Instance.ExportCurrentDrama)
                {
                    foreach (AssetManifest _asset in Engine.Manifest.GetAssets())
                    {
                        var localAssetPath = ToDramaAssetPath(_asset.Hash, LoadedDramaData.PackageName);
                        if (File.Exists(localAssetPath) && !SingletonMonoBehaviour<DebugManager>.Instance.IsOverridable(LoadedDramaData.PackageName, _asset.Path))
                        {
                            var outputPath = SingletonMonoBehaviour<DebugManager>.Instance.getOverridablePath(LoadedDramaData.PackageName, _asset.Path);
                            FileUtil.CreateDirectoryIfNotExist(outputPath);
                            File.Copy(localAssetPath, outputPath);
                        }
                    }
                }
                SingletonMonoBehaviour<DebugManager>.Instance.RefreshOverride(LoadedDramaData.PackageName);
                string text = ResourcesProvider.LoadText(asset.Path);
                this.StartGameV1(text, asset.Hash);
            }
            catch (Exception)
            {
                result = false;
            }

            if (!result)
            {
                yield return "failed";
            }
        }

        void StartGameV1(string text, string hash)
        {
            // The thread is created under the engine, named by the hash, and initialised and
            // loaded at the saved command id. It does not run until FadeAnimation calls Run.
            var cmdId = this.LoadedSaveData.CommandId;

            activeThread = Engine.transform.AddChildGameObjectComponent<CommandThreadV1>(hash);
            activeThread.Init(this.Engine, text, cmdId);
            activeThread.Load(cmdId);

            StartCoroutine(FadeAnimation());
        }
        #endregion
    }
}
