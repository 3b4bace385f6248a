/*
 * Runs the in-game common menu modal: a panel of option buttons plus a lower row of icon buttons.
 * It switches between views by clearing both containers and spawning new buttons from hidden
 * templates. Init halts auto play, Remap wires the close controls and detaches the templates, and
 * LoadMainOptions draws the first view. Each view records in prevView the view that Back returns
 * to, so the main view leads to user options and back again. Buttons for the shop, settings, links
 * and other modals call into global managers and may hide the menu first.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

namespace QuavoTo {
    public class ModalGameCommonMenu : GNUIModal {
        private Transform ContentOpts;
        private Transform LowerContOpts;

        private Button OptBtn;
        private Button OptBtnIco;

        private Button LowerOptBtn;

        private Action actualView;
        /// <summary>
        /// Target of Back; it is null while the main view is shown, which makes Back do nothing
        /// there.
        /// </summary>
        private Action prevView;

        /// <summary>
        /// Builds a Resources path under res/menu; for example, "shopIco" becomes
        /// "res/menu/shopIco", which is then used to load icon sprites.
        /// </summary>
        public string IconPath(string iconFile)
        {
            return "res/menu/"+iconFile;
        }
        
        public override void Init()
        {
            base.Init();
            
            SingletonMonoBehaviour<GameManager>.Instance.AutoStop();
            
            Remap();

            LoadMainOptions();
        }

        /// <summary>
        /// Pulls a template child out of its container and parks it, inactive, under the
        /// container's parent. Clear's DestroyChildren therefore never destroys it, and clones
        /// start inactive until the Add methods activate them. A missing template throws instead of
        /// returning null, since every Add method instantiates from one.
        /// </summary>
        private T ItemTemplate<T>(string childName, Transform parent) where T: Component
		{
			var item = transform.Child<T>(childName, true);

			if (item) {
				item.transform.parent = parent;
				item.gameObject.SetActive (false);
			} else {
				throw new Exception("Child not found: " + childName);
			}
			return item;
		}

        public override void Remap()
        {
            // The hide button and the background block close the menu the same way. When an
            // AdManager exists, a "menu" ad is requested first, but Hide runs immediately rather
            // than from the empty ad callback.
            transform.Child<Button>("BtnHide", true).onClick.AddListener(() =>
            {
                if (AdManager.IsInstantiated())
                {
                    SingletonMonoBehaviour<AdManager>.Instance.ShowAdData("menu", () =>
                    {

                    });
                }

                Hide();
            });



            transform.Child<Button>("block", true).onClick.AddListener(() =>
            {
                if (AdManager.IsInstantiated())
                {
                    SingletonMonoBehaviour<AdManager>.Instance.ShowAdData("menu", () =>
                    {

                    });
                }

                Hide();
            });

            ContentOpts = transform.Child("Options", true);
            OptBtn = ItemTemplate<Button>("OptBtn", ContentOpts.transform.parent);
            OptBtnIco = ItemTemplate<Button>("OptBtnIco", ContentOpts.transform.parent);

            LowerContOpts = transform.Child("LowerOpts", true);
            LowerOptBtn = ItemTemplate<Button>("OptIco", LowerContOpts.transform.parent);

        }

        private void OnDestroy()
        {
        }

        public static void Show()
        {
            GlobalSceneManager.ShowModal<ModalGameCommonMenu>(ModalName.MODAL_GAME_COMMON_MENU, null, null);
        }

        /// <summary>
        /// Empties both the option list and the lower icon row; views that add no lower icons leave
        /// that row blank.
        /// </summary>
        private void Clear()
        {
            ContentOpts.DestroyChildren();
            LowerContOpts.DestroyChildren();
        }

        /// <summary>
        /// User view: shows the ID as a label with an empty handler, followed by name, language and
        /// Back; Back returns to the main view.
        /// </summary>
        private void LoadUserOptions()
        {
            prevView = LoadMainOptions;
            Clear();

            AddButton(
                "ID : " + SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.identifier,
                () =>
                {

                }
            );
            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_USER_NAME"),
                OpenChangeName
            );

            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_LANGUAGE"),
                () => { GlobalSceneManager.ShowChangeLanguage(); }
                
            );
            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_BACK"),
                Back
            );
        }

        /// <summary>
        /// Main view: resets prevView so nothing is behind it, then rebuilds every option and the
        /// lower social icons.
        /// </summary>
        private void LoadMainOptions()
        {
            prevView = null;
            Clear();
            
            // Reset asks for confirmation first. The trailing true is closeAfter, so the menu
            // hides before the confirmation opens.
            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_RESET_EPISODE"),
                "restartIco",
                Color.white,
                () =>
                {
                    GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("EPISODE_DATA_RESET"), "",
                        //ok callback
                        () =>
                        {
                            //restart episode
                            var dmd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetDramaMasterData(DeviceUtil.GetPackageName());
                            // The drama comes from the app's package name, and the episode comes
                            // from the save currently loaded in the game.
                            var emd = SingletonMonoBehaviour<MasterDataManager>.Instance.GetEpisodeMasterData(SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData.EpisodeId);

                            Debug.LogFormat("emd.EpisodeId:{0}", emd);
                            // The reset only proceeds when a save exists in the default slot and
                            // loads; otherwise the confirmation closes with nothing done.
                            if (SingletonMonoBehaviour<GameManager>.Instance.ExistsSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT))
                            {
                                var sd = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                                if (sd != null)
                                {
                                    var loading = GlobalSceneManager.ShowLoading();

                                    // The server reset runs with the loading window shown. On
                                    // success the episode restarts in the default slot; on failure
                                    // the loading window is hidden and nothing else happens.
                                    SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStoryReset(
                                        sd,
                                        () =>
                                        {
                                            if (loading != null) loading.Hide();
                                            SingletonMonoBehaviour<GameManager>.Instance.RequestGameStart(dmd.DramaId, emd.EpisodeId, GameManager.DEFAULT_SAVE_SLOT);
                                        },
                                        () =>
                                        {
                                            if (loading != null) loading.Hide();
                                        });
                                }
                            }
                        },
                        //cancel callback
                        () =>
                        {

                        },
                        true
                    );
                },
                true
                );

            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_SHOP"),
                "shopIco",
                Color.white,
                OnOpenShop
            );

            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_USER_SETTING"),
                "userSettings",
                Color.white,
                LoadUserOptions
            );

            // Passing the method group binds the GameManager instance that is current when this
            // view is built; closeAfter hides the menu before auto play starts.
            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_AUTO_PLAY"),
                "autoPlayIco",
                Color.white,
                SingletonMonoBehaviour<GameManager>.Instance.AutoNormal,
                true
            );

            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("DRAMA_LIST_LINK"),
                "recommendIco",
                new Color32(191, 0, 103, 255),
                () =>
                {
                    MetricsAnalyticsData.PushData("click", "gl_url");
                    DeviceUtil.OpenRecommendUrl();
                }
            );

            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_NEWS"),
                "newsIco",
                Color.white,
                () =>
                {
                    // Language ID 6 selects the VK page and analytics tag, and any other language
                    // selects the Facebook app; both paths then record a gl_url click.
                    if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId == 6)
                    {
                        MetricsAnalyticsData.PushData("click", "newsvk");
                        DeviceUtil.OpenVkUrl();
                    }
                    else
                    {
                        MetricsAnalyticsData.PushData("click", "newsfb");
                        DeviceUtil.OpenFacebookApp();
                    }
                    MetricsAnalyticsData.PushData("click", "gl_url");
                }
            );

            // The minigame entry appears only when the status names the slot game; a null
            // MiniGameStatus makes the comparison false and leaves the entry out.
            if (SingletonMonoBehaviour<UserDataManager>.Instance.MiniGameStatus?.Game == "slot")
            {
                // Badge becomes a count of 1 or 0; with 0, the badge keeps whatever state the icon
                // template gives it.
                var badge = (SingletonMonoBehaviour<UserDataManager>.Instance.MiniGameStatus?.Badge == true) ? 1 : 0;
                AddButtonWithBadge(
                    SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("MINIGAMES"),
                    "jackpotIco",
                    Color.white,
                    badge,
                    LoadMinigames
                );
            }

            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_GAME_SETTING"),
                "gameSettingsIco",
                Color.white,
                InGameSettingsModal.Show
            );

            AddButton(
                SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("BUTTON_BACKLOG"),
                "backlogIco",
                Color.white,
                GameUIManager.Instance.ShowStoryLog
            );
            // Debug builds get an extra plain button that opens the debug settings modal without
            // closing this menu.
            if (SingletonMonoBehaviour<DebugManager>.Instance.IsDebugBuild) AddButton("DEBUG", InGameSettingsDebugUI.Show);

            AddLowerIcon("fbIco", () =>
            {
                MetricsAnalyticsData.PushData("click", "fb");
                DeviceUtil.OpenFacebookApp();
            });
            // For language ID 6 only, the VK icon is placed between the Facebook and Twitter
            // icons.
            if(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId == 6)
            {
                AddLowerIcon("vkIco", () =>
                {
                    MetricsAnalyticsData.PushData("click", "vk");
                    DeviceUtil.OpenVkUrl();
                });
            }
            AddLowerIcon("twitIco",() => {
                MetricsAnalyticsData.PushData("click", "twitter");
                DeviceUtil.OpenTwitterApp();
            });
            AddLowerIcon("InstIco",() => {
                MetricsAnalyticsData.PushData("click", "instagram");
                DeviceUtil.OpenInstagramApp();
            });
        }

        /// <summary>
        /// Account details view: each line is a plain button with no handler, and Back returns to
        /// the user options view.
        /// </summary>
        private void LoadUserInfo()
        {
            prevView = LoadUserOptions;
            Clear();
            
            AddButton($"Points: {SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point}");
            AddButton($"Tickets: {SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum}");
            AddButton($"Rubies: {SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby}");
            AddButton($"Language ID: {SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId}");
            // The timestamp ticks build a DateTime of unspecified kind, which ToLocalTime treats
            // as UTC; hh gives a 12-hour clock with no AM/PM marker.
            AddButton($"Next ticket\n{new DateTime(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.nextTicketTimeStamp.Ticks).ToLocalTime():hh:mm:ss}");
            AddButton($"EMail\n{SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.email}");
            AddButton($"Identifier\n{SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.identifier}");
            AddButton("Back", Back);
        }

        private void Back()
        {
            prevView?.Invoke();
        }

        /**
         * Add a simple button
         */
        private Button AddButton(string label, Action onPush = null, bool closeAfter = false)
        {
            // Clones the plain template into the options list; the clone starts inactive like its
            // template and is only activated once it is wired.
            var newButton = Instantiate(OptBtn, Vector2.zero, new Quaternion(), ContentOpts).GetComponent<Button>();
            
            var text = newButton.transform.Child<Text>("Text", true);
            if (!(text is null))
            {
                text.transform.GetComponent<Text>().SetText(label);
            }

            // default hide badge
            newButton.transform.Child<Image>("Badge", true)?.gameObject.SetActive(false);
            
            // Hide is called before the handler, so a handler that opens another modal does so
            // after this menu has been told to hide; a null onPush is skipped.
            newButton.onClick.AddListener(() => {
				if (closeAfter) {
					Hide ();
				}
				if (onPush != null) {
					onPush();
				}
			});
			newButton.gameObject.SetActive(true);
            return newButton;
        }

        /// <summary>
        /// Relies on AddButton having hidden the badge, so a count of 0 or less stays hidden. A
        /// positive count shows the badge and writes the number (3 becomes "3"); a missing Badge or
        /// count child just returns the button.
        /// </summary>
        private Button AddButtonWithBadge(string label, int badge = 0, Action onPush = null, bool closeAfter = false)
        {
            var newButton = AddButton(label, onPush, closeAfter);
            if (badge > 0)
            {
                newButton.transform.Child<Image>("Badge", true)?.gameObject.SetActive(true);
                var ico = newButton.transform.Child<Image>("Badge", true);
                if (ico is null)
                {
                    return newButton;
                }
                var countText = ico.transform.Child<Text>("count", true);
                if (countText is null)
                {
                    return newButton;
                }
                countText.transform.GetComponent<Text>().SetText(badge.ToString());
            }

            return newButton;
        }

        private Button AddButton(string label,string iconName, Color color, Action onPush, bool closeAfter = false)
        {
            // Works like the plain AddButton but uses the icon template, with a tinted sprite
            // loaded from res/menu; it leaves the Badge child untouched.
            var newButton = Instantiate(OptBtnIco, Vector2.zero, new Quaternion(), ContentOpts).GetComponent<Button>();
            
            var text = newButton.transform.Child<Text>("Text", true);
            if (!(text is null))
            {
                text.transform.GetComponent<Text>().SetText(label);
            }
            newButton.onClick.AddListener(() => {
				if (closeAfter) {
					Hide ();
				}
				onPush();
			});

			newButton.gameObject.SetActive(true);
            var icon = newButton.transform.Child<Image>("Icon", true);
            // The tint multiplies the sprite, so Color.white keeps the sprite's own colours.
            icon.color = color;
            icon.sprite = Resources.Load<Sprite>(IconPath(iconName));
            newButton.gameObject.SetActive(true);
            return newButton;
        }

        /// <summary>
        /// With the icon overload nothing hides the badge beforehand, so a count of 0 leaves it in
        /// the template's state; a positive count shows it with the number.
        /// </summary>
        private Button AddButtonWithBadge(string label,string iconName, Color color, int badge = 0, Action onPush = null, bool closeAfter = false)
        {
            var newButton = AddButton(label, iconName, color, onPush, closeAfter);
            if (badge > 0)
            {
                newButton.transform.Child<Image>("Badge", true)?.gameObject.SetActive(true);
                var ico = newButton.transform.Child<Image>("Badge", true);
                if (ico is null)
                {
                    return newButton;
                }
                var countText = ico.transform.Child<Text>("count", true);
                if (countText is null)
                {
                    return newButton;
                }
                countText.transform.GetComponent<Text>().SetText(badge.ToString());
            }

            return newButton;
        }

        /// <summary>
        /// Lower-row icons have no label; the sprite is set on the button's own Image, and the same
        /// order of Hide first, then the handler, applies.
        /// </summary>
        private Button AddLowerIcon(string iconName, Action onPush, bool closeAfter = false) {
            var newButton = Instantiate(LowerOptBtn, Vector2.zero, new Quaternion(), LowerContOpts).GetComponent<Button>();

            newButton.onClick.AddListener(() => {
				if (closeAfter) {
					Hide ();
				}
				onPush();
			});

            newButton.GetComponent<Image>().sprite = Resources.Load<Sprite>(IconPath(iconName));
            newButton.gameObject.SetActive(true);

            return newButton;
        }

        public void OnOpenShop()
        {
            // Opens the shop on the tab keyed "ruby".
            var prm = new Dictionary<string, object>();
            prm.Add("tab", "ruby");
            GlobalSceneManager.ShowShop(prm);
        }


        public void OpenRecommend()
        {
            // Opens the recommendation modal with an empty row list.
            var items = new List<ModalDramaRecommend.Row>();
            ModalDramaRecommend.Show().Load(items);
        }


        public void OpenChangeName()
        {
            // The input is prefilled with the nickname from the loaded drama save; an accepted
            // name is stored through UserDataManager, not written back to that save here.
            ModalInput.Show(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("SETTING_NAME"), "",SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaSaveData.NickName,(newName)=>{

                // The length limit comes from the max_name_size constant, defaulting to 10. The
                // same value fills the error text, so "up to {0}" becomes "up to 10".
                var maxNameSize = SingletonMonoBehaviour<MasterDataManager>.Instance.GetIntConstant("max_name_size", 10);
                if(StringUtil.NickNameValidate(newName, maxNameSize))
                {
                    SingletonMonoBehaviour<UserDataManager>.Instance.SetCharacterName(newName);
                }
                else
                {
                    var nameValidMessage = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("INVALID_NICKNAME");
					if(nameValidMessage.Contains("{0}")){
						nameValidMessage = string.Format( nameValidMessage, maxNameSize);
					}
                    GlobalSceneManager.ShowMessageModal(nameValidMessage);
                }
            });
        }

        public void LoadMinigames()
        {
            // The minigames scene is loaded only from EndGame's callback, after the running game
            // has been ended.
            SingletonMonoBehaviour<GameManager>.Instance.EndGame(() =>
            {
                GlobalSceneManager.LoadMinigamesScene();
            });
        }
    }
}
