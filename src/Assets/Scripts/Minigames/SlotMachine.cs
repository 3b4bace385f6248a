/*
 * Runs a three-reel slot machine minigame. A play tap requests a result, either from the server
 * through ApiManager or generated locally (random, forced win or forced loss). The reels then spin
 * to three matching icons or to a mismatched set, and the win or fail effect plays. Awake groups
 * icon textures by their names and finds child UI objects, and Start collects the reel sliders and
 * fills them with shuffled icons. A win may offer a rewarded video for bonus points, falling back
 * to a plain points message. readyToPlay blocks overlapping plays, and Update turns key presses
 * into reel pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuavoTo;
using QuavoTo.Minigames;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static QuavoTo.AdManager;

namespace QuavoTo.Minigames
{
    public class SlotMachine : SingletonMonoBehaviour<SlotMachine>
    {
        /// <summary>
        /// When true, the play button asks for a RANDOM local result instead of a REMOTE server
        /// result; the lambda in Awake reads it at click time, so changing it later still takes
        /// effect.
        /// </summary>
        public bool PlayLocally = false;
        /// <summary>
        /// While true, Update overwrites the points label every frame; switching it off through
        /// toggleShowRandomPoints restores curPoints.
        /// </summary>
        public bool showRandomPoints = false;
        /// <summary>
        /// Points from the latest result; Play resets it to 0 before requesting a new one.
        /// </summary>
        public int curPoints = 0;

        /// <summary>
        /// Names of child objects looked up in Awake; the gained-points text is searched under
        /// vfxWin, not under this transform.
        /// </summary>
        const string VFX_WIN = "vfxWin",
        VFX_FAIL = "vfxFail",
        BTN_PLAY = "btnPlay",
        TXT_GAINED_POINTS = "txtGainedPoints",
        LBL_TAP_TO_PLAY = "lblTapToPlay";

        public UnityEngine.Animation vfxWin,
        vfxFail;

        public Button btnPlay;
        public Material GlowMaterial;
        public AudioClip SFX_OnPlay;

        public Texture2D[] iconsTextures;
        /// <summary>
        /// Keys are the middle part of an icon name, e.g. "icon_3_a" gives key "3"; a remote
        /// PrizeID is converted to a string and used as one of these keys.
        /// </summary>
        private Dictionary<string, List<Texture>> iconGroups = new Dictionary<string, List<Texture>>();

        private List<SlotMachineSlider> sliders;
        /// <summary>
        /// True while any reel is still spinning; sliders is only assigned in Start.
        /// </summary>
        private bool anyRunning => sliders.Any(s => s.running);

        public TextMeshProUGUI lblTapToPlay,
        txtGainedPoints;

        private bool _readyToPlay = true;
        /// <summary>
        /// Setting this also shows or hides the tap-to-play label and the minigame buttons, so one
        /// assignment switches the whole idle UI.
        /// </summary>
        public bool readyToPlay
        {
            get
            {
                return (_readyToPlay);
            }
            set
            {
                _readyToPlay = value;
                lblTapToPlay?.gameObject.SetActive(value);
                SingletonMonoBehaviour<MinigamesUIManager>.Instance.visibleBtns = value;
            }
        }

        private void Awake()
        {
            // Names are split on '_' and '.', and only names with exactly three parts starting
            // with "icon" are grouped; "icon_3_a" qualifies, "icon_3" and "bg_3_a" do not.
            iconsTextures.ForEach(icoTex =>
            {
                var slug = icoTex.name.Split(new char[] { '_', '.' });
                if (slug[0] == "icon" && slug.Length == 3)
                {
                    iconGroups.TryAddValue(slug[1], icoTex);
                }
            });

            vfxWin = transform.Child<UnityEngine.Animation>(VFX_WIN, true);
            vfxFail = transform.Child<UnityEngine.Animation>(VFX_FAIL, true);

            // Both effects stay hidden until a result needs them; the play methods activate and
            // hide them again.
            vfxWin.gameObject.SetActive(false);
            vfxFail.gameObject.SetActive(false);

            btnPlay = transform.Child<Button>(BTN_PLAY, true);
            txtGainedPoints = vfxWin.transform.Child<TextMeshProUGUI>(TXT_GAINED_POINTS, true);
            lblTapToPlay = transform.Child<TextMeshProUGUI>(LBL_TAP_TO_PLAY, true);

            SingletonMonoBehaviour<UserDataManager>.Instance.MiniGameStatus.Badge = false;

            if (btnPlay)
            {
                // The mode is chosen when the button is clicked, not when the listener is added.
                btnPlay.onClick.AddListener(() => Play(PlayLocally ? ResultType.RANDOM : ResultType.REMOTE));
            }
        }

        private void Start()
        {
            // Runs after Awake, so iconGroups is already built when the reels are filled;
            // readyToPlay = true makes the label and buttons visible.
            sliders = gameObject.GetComponentsInChildren<SlotMachineSlider>().ToList();
            LoadIcons();
            readyToPlay = true;
        }

        private void LoadIcons()
        {
            // Fewer than four textures throws; the loop below also reads the first three entries
            // of each shuffled list.
            if (iconsTextures.Length < 4)
            {
                throw new Exception("Not enough icons for slot machine");
            }

            sliders.ForEach(sld =>
            {
                sld.ClearIcons();
                // Sorting by fresh Guids shuffles the textures separately for each reel, then the
                // first three of that order are appended again; with 6 textures a reel holds 9
                // entries ending in copies of its first three.
                var icos = iconsTextures.OrderBy(t => Guid.NewGuid()).ToList();
                icos.ForEach(tex => sld.AddIcon(tex));
                for (int i = 0; i < 3; i++)
                {
                    sld.AddIcon(icos[i]);
                }
                sld.RefreshMinMaxVals();
                sld.SetRandomSlot();
            });
        }

        private void StartAnimation(int A, int B, int C)
        {
            // Arguments are indices into iconsTextures, not into a reel's shuffled order; each
            // reel is sent the texture's name.
            sliders[0].GoToTex(iconsTextures[A]?.name);
            sliders[1].GoToTex(iconsTextures[B]?.name);
            sliders[2].GoToTex(iconsTextures[C]?.name);
        }

        private async Task FailResult()
        {
            var rdmIcons = new List<int>();

            // Draws indices from 2 up to Length-1 and lets any value appear at most twice, so the
            // three reels never all match; drawing 5,5 then 5 rejects the third 5 and draws again.
            // Indices 0 and 1 never appear in a loss.
            while (rdmIcons.Count < 3)
            {
                int val = UnityEngine.Random.Range(2, iconsTextures.Length);

                if (!rdmIcons.Contains(val) || rdmIcons.Count(v => v == val) < 2)
                {
                    rdmIcons.Add(val);
                }

                // Each draw, accepted or not, costs one frame.
                await new WaitForEndOfFrame();
            }

            StartAnimation(rdmIcons[0], rdmIcons[1], rdmIcons[2]);

            // Returns only after every reel has stopped, so Play shows the fail effect after the
            // spin.
            await new WaitUntil(() => !anyRunning);
        }

        private async Task SuccessResult(int val)
        {
            // All three reels go to the same texture, which forms the winning line.
            StartAnimation(val, val, val);

            await new WaitUntil(() => !anyRunning);
        }

        public void OnSlotFinish()
        {
        }

        /// <summary>
        /// Turns the callback API into an awaitable; on the error callback resp stays null, which
        /// RequestResult reads as canPlay false.
        /// </summary>
        private async Task<UserMinigameResult> CallMinigameResult()
        {
            bool done = false;
            UserMinigameResult resp = null;

            ApiManager.Instance.RequestMiniGameStart((mr) =>
            {
                resp = mr;
                done = true;
            }, () =>
            {
                done = true;
            });

            await new WaitUntil(() => done);

            return resp;
        }

        private async Task<PlayResult> RequestResult(ResultType rType = ResultType.REMOTE)
        {
            PlayResult result = default(PlayResult);
            result.canPlay = true;

            switch (rType)
            {
                case ResultType.REMOTE:
                    var resMini = await CallMinigameResult();
                    // A null response or PrizeID -1 gives canPlay false; PrizeID 0 allows play
                    // with no icon group; a positive PrizeID names a group, e.g. 3 gives "3".
                    // Whether the play wins depends on Point, not PrizeID.
                    result.canPlay = resMini?.PrizeID > -1;
                    result.points = resMini?.Point ?? default(int);
                    result.adBonus = resMini?.Ad ?? default(int);
                    result.adNetwork = resMini?.AdNetwork;

                    if (resMini?.PrizeID > 0)
                    {
                        result.iconGroupName = resMini.PrizeID.ToString();
                    }

                    break;


                case ResultType.WIN:
                    result.points = UnityEngine.Random.Range(10, 100);
                    // Random.Range with ints excludes the maximum, so a forced win gives 10 to 99
                    // points from a random group.
                    result.iconGroupName = iconGroups.Keys.ToArray()[UnityEngine.Random.Range(0, iconGroups.Keys.Count)];
                    break;

                case ResultType.LOSE:
                    result.points = 0;
                    break;

                case ResultType.RANDOM:
                    // A roll of 81 to 99 (19 out of 100) wins 10 to 99 points; otherwise 0. The
                    // group is always picked but only used when points are above 0.
                    result.points = UnityEngine.Random.Range(0, 100) > 80 ? UnityEngine.Random.Range(10, 100) : 0;
                    result.iconGroupName = iconGroups.Keys.ToArray()[UnityEngine.Random.Range(0, iconGroups.Keys.Count)];
                    break;
            }

            return result;
        }

        public async Task PlayWinAnimation(Texture icon)
        {
            if (icon && vfxWin)
            {
                // Tweens the minigame UI alpha from 1f toward 0.5f, then sets it to 0.1f once the
                // tween finishes, dimming the UI behind the win effect.
                var fadeBtn = iTween.AsyncValueTo(gameObject, 1f, 0.5f, v =>
                {
                    SingletonMonoBehaviour<MinigamesUIManager>.Instance.alpha = v;
                }, 0.25f);

                await fadeBtn;

                SingletonMonoBehaviour<MinigamesUIManager>.Instance.alpha = 0.1f;
                vfxWin.gameObject.SetActive(true);
                // The win sound plays three times, half a second apart, in realtime seconds, so
                // timeScale does not affect the spacing.
                vfxWin.GetComponent<AudioSource>().Play();

                await new WaitForSecondsRealtime(.5f);
                vfxWin.GetComponent<AudioSource>().Play();
                await new WaitForSecondsRealtime(.5f);
                vfxWin.GetComponent<AudioSource>().Play();

                await new WaitUntil(() => !vfxWin.isPlaying);

                // After the animation ends, the win screen stays up 2 seconds and then until a key
                // or tap, before fading the UI back from its current alpha to 1.
                await new WaitForSecondsRealtime(2);

                await new WaitUntil(() => Input.anyKeyDown);

                vfxWin.gameObject.SetActive(false);
                fadeBtn = iTween.AsyncValueTo(gameObject, SingletonMonoBehaviour<MinigamesUIManager>.Instance.alpha, 1, v =>
                {
                    SingletonMonoBehaviour<MinigamesUIManager>.Instance.alpha = v;
                }, 0.25f);
                await fadeBtn;
            }
        }

        /// <summary>
        /// Shows the fail effect until its animation stops, then hides it; without vfxFail it
        /// returns at once.
        /// </summary>
        public async Task PlayFailAnimation()
        {
            if (vfxFail)
            {
                vfxFail.gameObject.SetActive(true);

                await new WaitUntil(() => !vfxFail.isPlaying);

                vfxFail.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Null or empty names give null; a name missing from iconGroups makes the dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public Texture getIcon(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return null;
            }

            var list = iconGroups[groupName];

            // Any texture in the group can be chosen, so wins with the same group can show
            // different icons.
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Write-only; 25 is shown as "25 pts", and nothing happens without a label.
        /// </summary>
        public int gainedPoints
        {
            set
            {
                if (txtGainedPoints)
                {
                    txtGainedPoints.text = string.Format("{0} pts", value);
                }
            }
        }

        public void toggleShowRandomPoints(bool? isOn)
        {
            // Null flips the current state; true or false sets it directly.
            showRandomPoints = isOn ?? !showRandomPoints;

            if (!showRandomPoints)
            {
                gainedPoints = curPoints;
            }
        }

        public void toggleShowRandomPoints(string isOn)
        {
            // Only "true" in any letter case turns the display on; every other string turns it
            // off.
            toggleShowRandomPoints(isOn.ToLower() == "true");
        }

        public async Task Play(ResultType rType = ResultType.REMOTE)
        {
            // Waits one frame, then silently ignores the call if reels are spinning or a play is
            // in progress.
            await new WaitForEndOfFrame();

            if (!anyRunning && readyToPlay)
            {
                // Blocks further plays and hides the label and buttons until this play finishes.
                readyToPlay = false;
                gainedPoints = curPoints = 0;

                if (SFX_OnPlay)
                {
                    AudioManager.Play(SFX_OnPlay, "sfx", AudioManager.PlayMode.ONCE, AudioGroup.GroupType.SFX);
                }

                var calldata = await RequestResult(rType);

                if (calldata.canPlay)
                {
                    gainedPoints = curPoints = calldata.points;
                    if (calldata.points > 0)
                    {
                        Texture icon = getIcon(calldata.iconGroupName);
                        // SuccessResult needs an index, so the chosen texture is looked up in
                        // iconsTextures.
                        await SuccessResult(Array.IndexOf(iconsTextures, icon));
                        await PlayWinAnimation(icon);
                        // Defaults to Unity Ads; an exact "tapjoy" from the server selects Tapjoy.
                        // If that network has no rewarded video, the first network from
                        // GetMediations that has one is used; with none, only the points message
                        // is shown.
                        var mediation = MEDIATION.UNITYADS;
                        if (string.Equals(calldata.adNetwork, "tapjoy"))
                        {
                            mediation = MEDIATION.TAPJOY;
                        }

                        var mediations = SingletonMonoBehaviour<AdManager>.Instance.GetMediations();
                        if (!SingletonMonoBehaviour<AdManager>.Instance.IsRewardedVideoAvailable(mediation))
                        {
                            mediation = MEDIATION.NONE;
                            foreach (var m in mediations)
                            {
                                if (SingletonMonoBehaviour<AdManager>.Instance.IsRewardedVideoAvailable(m))
                                {
                                    mediation = m;
                                    break;
                                }
                            }
                        }

                        if (mediation != MEDIATION.NONE)
                        {
                            await GetAdBonus(mediation, calldata);
                        }
                        else
                        {
                            ShowGetPoint();
                        }
                        icon = null;
                    }
                    else
                    {
                        await FailResult();
                        await PlayFailAnimation();
                    }
                }
                else
                {
                    // Reached when the server refuses the play or the request failed.
                    GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("NOT_ENOUGH_MG_TRIES"));
                }

                readyToPlay = true;

                SingletonMonoBehaviour<MinigamesUIManager>.Instance.visibleBtns = true;
            }
        }

        public async Task GetAdBonus(MEDIATION media, PlayResult result)
        {
            var isWaiting = true;

            // The offered multiplier is adBonus + 1, e.g. Ad 2 shows 3. One modal callback plays
            // the video and the other just shows the points. A video error shows a network error
            // modal. Each path clears isWaiting at its end, which releases the wait below.
            GlobalSceneManager.ShowMessageModal(string.Format(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("GET_ADBONUS_MULTIPLE_POINT"), result.adBonus + 1), "", () =>
            {
                SingletonMonoBehaviour<AdManager>.Instance.ShowRewardedVideo(media, () =>
                {
                    RequestAdBonus(() =>
                    {
                        if (SingletonMonoBehaviour<AdManager>.IsInstantiated())
                        {
                            SingletonMonoBehaviour<AdManager>.Instance.ShowAdData("slot", () =>
                            {
                                isWaiting = false;
                            });
                        }
                    });
                }, () =>
                {
                    GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("NETWORK_DEFAULT_ERROR"), "", () =>
                    {
                        isWaiting = false;
                    });
                });
            }, () =>
            {
                ShowGetPoint(() =>
                {
                    isWaiting = false;
                });
            });

            await new WaitUntil(() => !isWaiting);
        }

        public void ShowGetPoint(Action cb = null)
        {
            // Gained points are the user's total minus the total MinigamesUIManager last recorded;
            // 1200 against 1150 shows 50. Closing the modal records the new total, so the same
            // points are not reported twice.
            int getPoint = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point - SingletonMonoBehaviour<MinigamesUIManager>.Instance.curPoints;

            if (getPoint > 0)
            {
                string txt = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("POINT_GET_COMPLETE");
                // If the localized text has no "{0}" placeholder, no modal is shown and the
                // callback runs at once.
                if (txt.Contains("{0}"))
                {
                    GlobalSceneManager.ShowMessageModal(string.Format(txt, getPoint), "", () =>
                    {
                        SingletonMonoBehaviour<MinigamesUIManager>.Instance.curPoints = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point;
                        if (cb != null)
                        {
                            cb?.Invoke();
                        }
                    });
                }
                else
                {
                    if (cb != null)
                    {
                        cb?.Invoke();
                    }
                }
            }
            else
            {
                if (cb != null)
                {
                    cb?.Invoke();
                }
            }
        }

        public void RequestAdBonus(Action cb)
        {
            // On failure the request is sent again with the same callback, so cb runs only after a
            // successful response.
            SingletonMonoBehaviour<ApiManager>.Instance.RequestMiniGameAdBonus(bonusRes =>
            {
                ShowGetPoint(cb);
            }, () =>
            {
                RequestAdBonus(cb);
            });
        }

        /// <summary>
        /// Fields default to false, 0 or null; RequestResult sets canPlay to true before applying a
        /// result type.
        /// </summary>
        public struct PlayResult
        {
            public bool canPlay;
            public int adBonus;
            public string adNetwork;
            public int points;
            public string iconGroupName;
        }

        /// <summary>
        /// REMOTE asks the server; RANDOM, WIN and LOSE are generated locally.
        /// </summary>
        public enum ResultType
        {
            REMOTE,
            RANDOM,
            WIN,
            LOSE
        }


        /// <summary>
        /// For callers that pass a string; names match without regard to case, and unknown names
        /// fall back to RANDOM. The returned task is not awaited.
        /// </summary>
        public void Play(string resultType)
        {
            ResultType rType = ResultType.RANDOM;

            if (!Enum.TryParse<ResultType>(resultType, true, out rType))
            {
                rType = ResultType.RANDOM;
            }
            Play(rType);
        }

        void Update()
        {
            // Each key press while reels spin marks the first running, not yet pushed reel as
            // pushed, so repeated taps work through the reels in order.
            if (Input.anyKeyDown && anyRunning)
            {
                var slider = sliders.FirstOrDefault(s => s.running && !s.pushed);
                if (slider)
                {
                    slider.pushed = true;
                }
            }

            if (showRandomPoints)
            {
                // Values range from 0 to 15 because the int maximum is excluded.
                gainedPoints = UnityEngine.Random.Range(0, 16);
            }
        }
    }
}
