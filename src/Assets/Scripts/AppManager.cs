/*
 * Holds app-wide behavior that is not tied to one scene. It reports errors and exceptions from
 * Unity's log to the server and reacts to pause and resume. On pause it saves progress and shows a
 * "back" ad. On resume it forces a new login when the last one is stale. It also starts episodes
 * from save data and runs named commands when a main scene loads. Start registers the scene
 * responder and log hook, and OnDestroy removes both.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace QuavoTo
{
    public class AppManager : SingletonMonoBehaviour<AppManager>, GlobalSceneResponder
    {
        /// <summary>
        /// Login staleness threshold in seconds: 3600, one hour.
        /// </summary>
        private const double refreshDuration = 60 * 60;

        /// <summary>
        /// A named command with string arguments. AddCommand builds these, and ExecuteCommands
        /// looks them up by key.
        /// </summary>
        private class AppCommand
        {
            public string command;
            public Dictionary<string, string> args;
        }

        bool pause = false;
        bool resume = false;
        /// <summary>
        /// Records the last pause flag before the editor check, so it is updated even in editor
        /// mode.
        /// </summary>
        public static bool realPauseStatus = false; //editor対策

        /// <summary>
        /// Queued commands keyed by name. ExecuteCommands removes an entry only when Execute
        /// returns true.
        /// </summary>
        private Dictionary<string, AppCommand> commands = new Dictionary<string, AppCommand>();

        void Start()
        {
            GlobalSceneManager.RegisterResponder(this);
            Application.logMessageReceived += HandleException;
        }

        void HandleException(string condition, string stackTrace, LogType type)
        {
            // Only Exception and Error entries are reported. Warnings, asserts and plain logs pass
            // through.
            if(type == LogType.Exception || type == LogType.Error)
            {
                string typeText = "";
                if(type == LogType.Exception)
                {
                    typeText = "exception";
                }
                else if(type == LogType.Error)
                {
                    typeText = "error";
                }
                SingletonMonoBehaviour<ApiManager>.Instance.RequestStackTraceReport(condition, typeText, stackTrace,null,null);
            }
        }

        void OnDestroy()
        {
            GlobalSceneManager.UnregisterResponder(this);
            Application.logMessageReceived -= HandleException;
        }

        public bool IsNeedLoginRequest()
        {
            // True only when more than refreshDuration has passed. A gap of 3601 returns true, and
            // 3600 returns false.
            return TimeUtil.SecondsSinceEpoch - SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.LastLoginAt  > refreshDuration;
        }

        void OnApplicationPause(bool pauseStatus)
        {
            realPauseStatus = pauseStatus;

            //editor対策
            if (EditorInteractManager.IsInEditorMode())
            {
                return;
            }

            // resume becomes true only on a paused-to-unpaused change. An unpause with no earlier
            // pause is not treated as a resume.
            if (pause && !pauseStatus)
            {
                resume = true;
            }

            pause = pauseStatus;

            // Going to background shows the weighted "back" ad, but only once the user has played.
            if(pauseStatus && SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsPlayed)
            {
                SingletonMonoBehaviour<AdManager>.Instance.ShowAdData("back");
            }

            if (pauseStatus)
            {
                // The flag is cleared on each pause, so a resume is acted on just once.
                resume = false;
                if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
                {
                    if (SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData != null)
                    {
                        // The save is marked dirty before the upload so the update request picks
                        // it up.
                        SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.IsDirty = true;
                        SingletonMonoBehaviour<GameManager>.Instance.UpdateRemoteUserData();
                    }
                }
            }
            else
            {
                if (resume)
                {
                    if (IsNeedLoginRequest())
                    {
                        // In game, the login is renewed by a request. Outside a game, the login
                        // scene is reloaded, but only from the main scene.
                        if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
                        {
                            SingletonMonoBehaviour<ApiManager>.Instance.RequestLogin();
                        }
                        else
                        {
                            if (SingletonMonoBehaviour<GlobalSceneManager>.Instance.IsMainScene())
                            {
                                GlobalSceneManager.ReloadLoginScene();
                            }
                        }
                    }
                }
            }
        }

        void OnApplicationQuit()
        {
        }

        //新しく入るリソースはここに書いていく
        public void OnSceneLoaded(string sceneName)
        {
            //editor対策
            if (EditorInteractManager.IsInEditorMode())
            {
                return;
            }

            // GameScene and any scene other than MainScene or TabletMainScene skip the command
            // pass.
            if (!string.Equals(sceneName, "GameScene"))
            {
                if (string.Equals(sceneName, "MainScene") || string.Equals(sceneName, "TabletMainScene"))
                {
                    //リソースを探すのはmainSceneだけ
                    var commandStr = new string[] {"drama" , "episode" };
                    ExecuteCommands(commandStr);
                }
            }
        }

        void ExecuteCommands(string[] list)
        {
            // An empty list returns early.
            if (list.Length == 0)
            {
                return;
            }

            foreach (string key in list)
            {
                if (commands.ContainsKey(key) && this.Execute(commands[key]))
                {
                    commands.Remove(key);
                }
            }
        }

        /// <summary>
        /// Empty names and names already in commands are ignored. The new command is executed at
        /// once and its result is not used.
        /// </summary>
        public void AddCommand(string _command, Dictionary<string, string> _args)
        {
            if (string.IsNullOrEmpty(_command)) return;
            if (commands.ContainsKey(_command)) return;

            AppCommand cmd = new AppCommand();

            cmd.command = _command;
            cmd.args = _args;

            this.Execute(cmd);
        }

        bool Execute(AppCommand cmd)
        {
            // A "referrer" command passes its "referrer" argument to DeviceUtil.SetReferrer.
            if (string.Equals(cmd.command, "referrer"))
            {
                if(cmd.args.ContainsKey("referrer"))
                {
                    DeviceUtil.SetReferrer(cmd.args["referrer"]);
                }
                
                if(cmd.args.ContainsKey("id"))
                {
                    var idStr = cmd.args["id"];
                }
                // Returns false on both paths, so a queued entry stays in commands after
                // ExecuteCommands runs it.
                return false;
            }
            return false;
        }

        public void StartEpisode(int dramaId, int episodeId)
        {
            DramaMasterData dmd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(dramaId);
            this.StartEpisode(dmd, dramaId, episodeId);
        }

        public void StartEpisode(DramaMasterData dmd, int dramaId, int episodeId)
        {
            UserSaveData sd = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dramaId, episodeId, GameManager.DEFAULT_SAVE_SLOT);
            // The server episode-start call is made only when a save exists in the default slot.
            // Without one, the player goes back to the main scene.
            if (sd != null)
            {
                SingletonMonoBehaviour<ApiManager>.Instance.RequestEpisodeStart(dramaId, episodeId, sd.ChapterId, sd.SaveSlot, () =>
                 {
                     // The save is read again after the server responds, keyed by dmd.DramaId,
                     // before the game starts with it.
                     sd = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, episodeId, GameManager.DEFAULT_SAVE_SLOT);
                     SingletonMonoBehaviour<GameManager>.Instance.StartGame(dmd, sd);
                 },
                () =>
                {
                    // On request failure the player returns to the main scene with the out-of-game
                    // flag set, the same as the no-save case.
                    GlobalSceneManager.LoadMainScene();
                    SingletonMonoBehaviour<GameManager>.Instance.SetOutGameFlg();
                });
            }
            else
            {
                GlobalSceneManager.LoadMainScene();
                SingletonMonoBehaviour<GameManager>.Instance.SetOutGameFlg();
            }
        }

        public void StartLastEpisode()
        {
            string packageName = DeviceUtil.GetPackageName();

            // The drama is found by this app's package name. Its EpisodeList must hold at least
            // one entry, since First() throws on an empty sequence.
            DramaMasterData dmd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(packageName);
            SingletonMonoBehaviour<GameManager>.Instance.RequestGameStart(dmd.DramaId, dmd.EpisodeList.First().EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
        }

        public void GoToMainScene()
        {
            GlobalSceneManager.LoadMainScene();
            SingletonMonoBehaviour<GameManager>.Instance.SetOutGameFlg();
        }

        public void OpenFirstScene()
        {
            Debug.Log("commands.Count: " + commands.Count);

            this.StartLastEpisode();
            return;
        }
    }
}
