using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace QuavoTo
{
    /// <summary>
    /// Standalone menu screen. It plays the intro movie once, then drives the title, main menu and
    /// settings screens. It also handles resolution, text size, BGM toggle and game start.
    /// </summary>
    public class IndividualScreen : DynamicUIBase
    {
        const string MAIN_MENU_SCREEN = "MainMenu",
                     TITLE_SCREEN = "Title";

        /// <summary>
        /// Shop tabs (RUBY, TICKET)
        /// </summary>
        public enum ShopType { Ruby, Ticket };

        /// <summary>
        /// Text size options
        /// </summary>
        public enum TextSize
        {
            Normal,
            Big
        };

        public StandaloneConfigAsset config
        {
            get { return GameManager.Instance.individualConfig; }
        }

        /// <summary>
        /// Resolutions
        /// </summary>
        public List<Vector2> ScreenResolutions = new List<Vector2>()
            {
                new Vector2(1024, 576),
                new Vector2(1152, 648),
                new Vector2(1280, 720),
                new Vector2(1366, 768),
                new Vector2(1600, 900),
                new Vector2(1920, 1080),
                new Vector2(2560, 1440),
                new Vector2(3840, 2160)
            };

        Camera UICamera;

        /// <summary>
        /// The nick name input
        /// </summary>
        public InputField NickNameInput,
                          FirstNameInput,
                          LastNameInput;

        /// <summary>
        /// The video player for intro purposes
        /// </summary>
        VideoPlayer videoPlayer;

        /// <summary>
        /// Kept in a field so InputHandler can run the same end-of-intro handler when the movie is
        /// skipped. It is assigned only when PlayVideo receives an OnFinish.
        /// </summary>
        UnityEngine.Video.VideoPlayer.EventHandler onIntroMovEnds;

        /// <summary>
        /// Language options
        /// </summary>
        Dropdown LangsDropDown, ResolutionsDropDown;

        /// <summary>
        /// Checker for the intro, this will surely play only once
        /// </summary>
        static bool introPlayed;

        /// <summary>
        /// Sets the resolution to defaults, set if the initial screen resolution is not the same as chosen resolution.
        /// </summary>
        public void Awake()
        {
            //Sets the resolution
            Vector2 maxSize = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);

            //Removes all resolutions larger than the current screen resolution
            ScreenResolutions.ToList().ForEachWithIndex<Vector2> ((R, idx) => {
                // The loop walks a ToList copy so removing from ScreenResolutions does not break
                // the enumeration. On a 1920x1080 display, 2560x1440 and 3840x2160 are dropped,
                // leaving six entries.
                if (R.x > maxSize.x || R.y > maxSize.y) {
                    ScreenResolutions.Remove (R);
                }
            });

            //The current screen resolution,
            //Sets the resolution to defaults, set if the initial screen resolution is not the same as chosen resolution
            Vector2 lowerSize = ScreenResolutions.FirstOrDefault();
            // The list is in ascending order, so lowerSize is the smallest resolution that fits. A
            // window larger than the display is shrunk to it in windowed mode (false means not
            // fullscreen).
            if (Screen.width > maxSize.x || Screen.height > maxSize.y) {
                Screen.SetResolution ( System.Convert.ToInt32 (lowerSize.x), System.Convert.ToInt32 (lowerSize.y), false);
            }

            // Keeps the display from dimming during the menu and the intro movie.
            Screen.sleepTimeout = SleepTimeout.NeverSleep; //System will not sleep
        }

        /// <summary>
        /// Initiate the Menu
        /// </summary>
        public override void Init()
        {
            base.Init();

            // A non-empty Screens list means the menu prefab is already loaded. Returning here
            // avoids instantiating it twice and replaying the intro.
            if (Screens.Count > 0) return; //Opened again on the way back from a page: the menu is already loaded and shown

            //Sets the proper orientation first before loading anything
            Screen.orientation = config.isPortrait ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeRight;

            UICamera = UIManager.Instance.UICamera;

            UICamera.backgroundColor = Color.black;

            LoadMenuPrefab(); //Loads the assigned prefab

            // This single continuation runs after the movie ends, after it is skipped, or at once
            // when there is no movie. introPlayed is static, so it survives the screen being
            // re-created and the intro plays at most once per run.
            System.Action playIntroCb = () =>
            {
                introPlayed = true;

                ScreenChange(MAIN_MENU_SCREEN);

                PlayBGM();
            };

            //TextSizeSetting for showing exaple and name of bic size
            Transform Examples = transform.Child("TextSizeSetting", true);
            Text size = Examples.Child<Text>("context", true);
            size.text = MasterDataManager.Instance.I18N("TEXT_SIZE_EXAMPLE");
            // The movie plays only when it has not played yet and a movie path is configured.
            // Otherwise the main menu opens immediately.
            if (!introPlayed && !string.IsNullOrEmpty(StandaloneConfigAsset.introMovie))
            {
                //Play the video intro
                PlayVideo(StandaloneConfigAsset.introMovie, playIntroCb);
            }
            else
            {
                playIntroCb();
            }

            // This runs right after the intro is started, not after it ends.
            if (UserDataManager.Instance.HasLoginBonus())
                UserDataManager.Instance.AnnounceLoginBonus();
        }

        /// <summary>
        /// Plays the background music
        /// </summary>
        public void PlayBGM()
        {
            if (string.IsNullOrEmpty(StandaloneConfigAsset.bgmMenu)) return;

            // "MainMenuBGM" is the key ToggleBgm uses to find this track. REPEAT loops it.
            AudioManager.Play(Resources.Load(StandaloneConfigAsset.bgmMenu) as AudioClip, "MainMenuBGM", AudioManager.PlayMode.REPEAT, AudioGroup.GroupType.BGM, 0f);
        }

        /// <summary>
        /// Mutes or restores the menu track through its volume (1 or 0) instead of stopping it. It
        /// does nothing when no BGM is configured.
        /// </summary>
        private void ToggleBgm (bool isOn)
        {
            if (string.IsNullOrEmpty(StandaloneConfigAsset.bgmMenu)) return;
            
            AudioManager.GetVolume("MainMenuBGM", AudioGroup.GroupType.BGM);
            AudioManager.SetVolume("MainMenuBGM", AudioGroup.GroupType.BGM, isOn ? 1f : 0f);
        }

        /// <summary>
        /// Press anykey during videoplayback to skip video
        /// </summary>
        void InputHandler()
        {
            // A key press during the movie stops it and calls the end handler directly so the menu
            // still opens. The return keeps the same press from also leaving the title screen.
            if (videoPlayer && videoPlayer.isPlaying && Input.anyKeyDown)
            {
                videoPlayer.Stop();
                onIntroMovEnds(videoPlayer); //Trigger callback
                return;
            }
            // Any key on the title screen advances to the main menu.
            if (ActualScreen && ActualScreen.transform.name == TITLE_SCREEN && Input.anyKeyDown)
            {
                ScreenChange(MAIN_MENU_SCREEN);
                return;
            }

            // H writes every loaded language as "id title" pairs, comma separated, to the log.
            if (Input.GetKeyDown(KeyCode.H))
            {
                Debug.Log (string.Join (",", SingletonMonoBehaviour<MasterDataManager>.Instance.LanguageList.Select (d => $"{d.LanguageId} {d.Title}").ToArray ()));
            } 
        }

        /// <summary>
        /// Loads the Menu prefab to the scene present
        /// </summary>
        public void LoadMenuPrefab()
        {
            // The prefab is instantiated before Remap so Remap can find its children. The
            // orientation containers are toggled last.
            Prefab = PrefabManager.LoadPrefab(ENGINE_V1_COMPONENT.INDIVIDUAL_MAIN_MENU, transform).transform;
             
            Remap(); //Get all reference of every objects

            SetOrientation(config.isPortrait);
        }

        /// <summary>
        /// Updates to the state of the menu, we handle effects here
        /// </summary>
        /// <param name="ScreenName">Screen name.</param>
        public override void ScreenChange(string ScreenName)
        {
            base.ScreenChange(ScreenName);

            // The shop header shows only on the main menu. Every other screen closes it.
            if (ScreenName == MAIN_MENU_SCREEN)
            {
                ShopHeader.Show(transform);
            }
            else
            {
                ShopHeader.Close();
            }

        } 

        /// <summary>
        /// Gets all reference of every objects
        /// </summary>
        public override void Remap()
        {
            base.Remap();

            // Looked up by object name. SaveSettings and SavePlayerName read this field's text.
            NickNameInput = TextInputs.Find(t => t.transform.name == "InpNickName");

            //Get element language dropdown
            LangsDropDown = this.GetComponentsInChildren<Dropdown>(true).Where(e => e.transform.name == "CMBLangList").FirstOrDefault ();
            if(LangsDropDown != null)
            {
                LangsDropDown.options = MasterDataManager.Instance.LanguageList.Select(language => new Dropdown.OptionData(language.Title)).ToList();
                // The value is an index into LanguageList, the same list that built the options.
                // FindIndex gives -1 when the user's language id is not in it.
                LangsDropDown.value   = MasterDataManager.Instance.LanguageList.FindIndex(lang => lang.LanguageId == UserDataManager.Instance.UserStatus.LanguageId);
            }

            //Get element combobox resolution dropdown
            ResolutionsDropDown = this.GetComponentsInChildren<Dropdown>(true).Where(e => e.transform.name == "CMBScreenResolutions").FirstOrDefault ();
            if(ResolutionsDropDown != null)
            {
                // Built from the list already trimmed in Awake, so a dropdown index equals a
                // ScreenResolutions index, which SetResolution relies on. Labels read like "1280 x
                // 720".
                ResolutionsDropDown.options = ScreenResolutions.Select(SR => new Dropdown.OptionData(SR.x + " x " + SR.y)).ToList();
                // Matched on width only. The result is -1 when the current width is not listed.
                ResolutionsDropDown.value   = ScreenResolutions.FindIndex(SR => SR.x == Screen.width);
            }

            //Continue Game button
            Button btnContinueGame = this.GetElement<Button>("BtnContinueGame");

            // Toggle bgm listener
            Toggle TglBgm = this.GetElement<Toggle> ("TglBgm");
            if (TglBgm) {
                // The background image shows while BGM is off and the checkmark while it is on.
                TglBgm.onValueChanged.AddListener(a => {
                    ToggleBgm(TglBgm.isOn);
                    TglBgm.GetBackground().enabled = !TglBgm.isOn;
                    TglBgm.GetCheckMark().enabled = TglBgm.isOn;
                });
            }

            //context object for use Text
            Text context = transform.Child<Text>("context", true);
            if (context){
                // Follows the static GameTextUI.useBigFont set by TextBig/TextNormal, so the
                // choice carries over when the menu is rebuilt.
                context.fontSize = GameTextUI.useBigFont ? GameTextUI.bigFontSize : GameTextUI.smallFontSize;
            }

        }

        /// <summary>
        /// The tab name is the enum name in lower case: Ruby gives "ruby", Ticket gives "ticket".
        /// </summary>
        public void OnOpenShop(ShopType type)
        {
            var param = new Dictionary<string, object>();
            param.Add("tab", type.ToString().ToLower());
            GlobalSceneManager.ShowShop(param, false);
        } 

        void AddRuby ()
        {
            OnOpenShop (ShopType.Ruby);
        }

        void AddTicket ()
        {
            OnOpenShop (ShopType.Ticket);
        }

        void SetPlayerName (string newName)
        {
            // Null or empty input leaves the stored character name unchanged.
            if (!string.IsNullOrEmpty(newName))
            {
                UserDataManager.Instance.SetCharacterName(newName);
            }
        }

        void Back()
        {
            // Goes back only when a previous screen exists and differs from the current one.
            if (LastScreen && LastScreen != ActualScreen)
            {
                ScreenChange(LastScreen.transform.name);
            }
        }

        /// <summary>
        /// Plays a Video file and invokes action when movie finished.
        /// </summary>
        /// <param name="videoPath">Video path.</param>
        /// <param name = "OnFinish">OnFinish function</param>
        void PlayVideo(string videoPath, System.Action OnFinish = null)
        {
            //Create VideoPlayer
            videoPlayer = UICamera.gameObject.AddComponent<VideoPlayer>();

            //Set movie to video player
            videoPlayer.clip = (VideoClip) Resources.Load (videoPath, typeof (VideoClip));

            // With no clip to play, the finish callback runs at once so the menu still appears.
            if (videoPlayer.clip == null)
            {
                OnFinish();
                return;
            }

            // Set VideoPlayer parameters
            videoPlayer.renderMode = VideoRenderMode.CameraNearPlane; //Render to Camera planes
            videoPlayer.aspectRatio   = VideoAspectRatio.FitInside; //Fit video in plane
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource; //Play audio with audio source

            // Set Video player AudioSource
            AudioManager.setVideoAudioSource(videoPlayer);

            // Set VideoPlayer to play at awake
            videoPlayer.playOnAwake = true;

            //On load movie ends 
            if (OnFinish != null) {
                // Shared by the natural end (loopPointReached) and the skip path in InputHandler.
                // It removes the player, then continues to the menu.
                onIntroMovEnds = (source) => {
                    Destroy(videoPlayer); //Destroy VideoPlayer
                    OnFinish(); //Invoke OnFinish
                }; //Make a lambda function from callback
                videoPlayer.loopPointReached += onIntroMovEnds; //Will set a callback
            }

            // Deactivate camera render
            UICamera.gameObject.SetActive(false);

            //Forces to render camera before video content, without this, the screen will flash
            StartCoroutine(Delay(() =>
            {
                // The VideoPlayer was added to UICamera's GameObject, so this re-enables the
                // camera deactivated above, one second later.
                videoPlayer.gameObject.SetActive(true); // Re Activate Camera
            }, 1f));
        }

        /// <summary>
        /// Sets if to portrait/landscape mode
        /// </summary>
        void SetOrientation(bool isPortrait = true)
        {
            Debug.Log("SetOrientation:" + isPortrait);

            // Either container may be missing, so a prefab can carry only one layout.
            if (PortraitCont != null)
            {
                PortraitCont.gameObject.SetActive(isPortrait);
            }

            if (LandscapeCont != null)
            {
                LandscapeCont.gameObject.SetActive(!isPortrait);
            }
        }

        /// <summary>
        /// Starts the game
        /// </summary>
        void Play ()
        {
            // Fades out the main menu, then starts the first episode of the drama matching the
            // package name in the default save slot.
            if (config != null)
            {
                System.Action ScreenAction = () =>
                {
                    ScreenFade(MAIN_MENU_SCREEN, false, () =>
                    {
                        DramaMasterData DramaData = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(DeviceUtil.GetPackageName());

                        //Request the game to start
                        GameManager.Instance.RequestGameStart(DramaData.DramaId, DramaData.EpisodeList.First().EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                    });
                };

                ScreenAction();
            }
            else
            {
                throw new System.Exception("Config file not found");
            }
        }

        /// <summary>
        /// Resets the episode.
        /// </summary>
        /// <param name="episodeId">Episode identifier.</param>
        void ResetEpisode(int episodeId)
        {
            // Runs only after the player confirms. With a save in the default slot, the server
            // reset must succeed before Play. On failure the loading modal closes and the menu
            // stays. Without a save, Play starts directly.
            SingletonMonoBehaviour<UIManager>.Instance.ShowMessageModal(
                MasterDataManager.Instance.I18N("EPISODE_DATA_RESET"), "", () =>
                {
                    DramaMasterData DramaData = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPackageName());
                    EpisodeMasterData EpisodeData = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);

                    Debug.LogFormat("emd.EpisodeId:{0}", EpisodeData);

                    var hasCurrentScenes = GameManager.Instance.ExistsSaveData(DramaData.DramaId, EpisodeData.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                    if (hasCurrentScenes)
                    {
                        var userData = GameManager.Instance.LoadSaveData(DramaData.DramaId, EpisodeData.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                        if (userData != null)
                        {
                            GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                            // 1. 通信して、ユーザーのシンプル/オリジナルのシーン・言語のセーブコード情報を破棄する
                            SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStoryReset(userData, () =>
                            {
                                if (loading != null)
                                { 
                                    loading.Hide();
                                }
                                Play();
                            }, () =>
                            {
                                if (loading != null)
                                {
                                    loading.Hide();
                                }
                            });
                        }
                    }
                    else
                    {
                        Play();
                    }
                }, () =>
                {

                }, true);
        }

        /// <summary>
        /// Starts a new game.
        /// </summary>
        void NewGame ()
        {
            // A new game always resets and starts the drama's first episode.
            DramaMasterData DramaData = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(DeviceUtil.GetPackageName());
            ResetEpisode(DramaData.EpisodeList.First().EpisodeId);
        }

        void ContinueGame()
        {
            AppManager.Instance.StartLastEpisode();
        }

        void OpenSetting()
        {
            UIManager.ShowModal(ModalName.MODAL_SETTING);
        }

        void OpenDramaPage()
        {
            UIManager.OpenDramaPage(MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPackageName()).DramaId);
        }

        void OpenSearch()
        {
            UIManager.ChangeScreen("Prefabs/Screens/SearchScreen");
        }

        void OpenTop()
        {
            UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
        }

        /// <summary>
        /// Checks if combobox modification is made, if so, will set screen to that resolution.
        /// </summary>
        void SetResolution()
        {
            // Indexes the trimmed list. This depends on Remap building the dropdown options from
            // the same list in the same order.
            Vector2 lowerSize = ScreenResolutions[ResolutionsDropDown.value];
            Screen.SetResolution(System.Convert.ToInt32(lowerSize.x), System.Convert.ToInt32(lowerSize.y), false);
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        void SaveSettings()
        {
            //Save the player name on the user data
            SetPlayerName(NickNameInput.text);

            //Set screen resolution
            SetResolution();

            // Runs after the name and resolution are applied.
            Back(); //Pop up back to prev window

        }

        void SavePlayerName()
        {
            //Save the player name on the user data
            SetPlayerName(NickNameInput.text);
        }

        void TextBig()
        {
            GameTextUI.useBigFont = true;
            // Updates the sample text at once. The static flag is what later screens read.
            transform.Child<Text>("context", true).fontSize = GameTextUI.bigFontSize;
        }

        void TextNormal()
        {
            GameTextUI.useBigFont = false;
            transform.Child<Text>("context", true).fontSize = GameTextUI.smallFontSize;
        }

        public void OpenUrl (string url)
        {
            Application.OpenURL (url);
        }

        void Exit()
        {
            // The current screen fades out and is hidden before the application quits.
            ScreenFade(ActualScreen.transform.name, false, () =>
            {
                ActualScreen.gameObject.SetActive(false);
                Application.Quit();
            });
        }

        /// <summary>
        /// Keys are polled every frame so the skip and title advance respond on the press frame.
        /// </summary>
        void Update()
        {
            InputHandler(); //Executes the input usage
        }

    }
}
