/*
 * Drives the in-game HUD. It starts hidden, listens to GameUIManager's accelerate events to hide
 * or restore its buttons, and maps button handlers to GameManager calls such as auto play and
 * going home. Each frame it refreshes the rewarded video bonus button from UserDataManager's
 * countdown. OnVideoBonus picks an ad mediation, confirms with the player, plays the video and
 * requests the bonus after a reward. Tap and Next switch between two Animator triggers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuavoTo
{
	public class GameUI : GNUIGameComponent
    {
		private Animator animator;
		private Animator Animator{get{ return gameObject.GetComponentCache(ref this.animator);}}
		
		public override void Init()
		{
			// Goes through the setter, which also deactivates the game object, so the HUD starts
			// hidden.
			visible = false;
            base.Init();

			// Stopping acceleration restores all buttons, and starting it hides them through
			// ToggleByAutoMode.
			SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerateStops.AddListener(() =>
				ToggleByAutoMode(false));

			SingletonMonoBehaviour<GameUIManager>.Instance.OnDramaAccelerate.AddListener(() =>
				ToggleByAutoMode(true));

            // The badge shows the count 1 only when the mini-game badge flag is set and a game
            // name is recorded; otherwise it is hidden.
            if (SingletonMonoBehaviour<UserDataManager>.Instance.MiniGameStatus.Badge &&
                !string.IsNullOrEmpty(SingletonMonoBehaviour<UserDataManager>.Instance.MiniGameStatus.Game))
            {
                ShowBadge(1);
            }
            else
            {
                ShowBadge(0);
            }
        }

        private void Update()
        {
            // Runs every frame so the countdown text and button state follow the remaining time.
            UpdateVideoBonusButton();
        }

        void UpdateVideoBonusButton()
        {
            // When no bonus is available the button is hidden, and the code below still updates
            // the images and timer.
            if (!SingletonMonoBehaviour<UserDataManager>.Instance.IsVideoBonusAvailable())
            {
                transform.Child<Button>("BtnOnVideoBonus", true)?.gameObject.SetActive(false);
            }
            var seconds = (int)SingletonMonoBehaviour<UserDataManager>.Instance.GetTimeTillVideoBonus();

            // "on" shows once the wait has reached zero, and "off" shows while time remains.
            transform.Child<Image>("on", true)?.gameObject.SetActive(seconds <= 0);
            transform.Child<Image>("off", true)?.gameObject.SetActive(seconds > 0);

            var button = transform.Child<Button>("BtnOnVideoBonus", true);
            if (button)
            {
                button.interactable = seconds <= 0;
            }

            if (seconds > 0)
            {
                // Remaining seconds are shown as hours, minutes and seconds, e.g. 3725 becomes
                // 01:02:05; at zero the timer text is not rewritten.
                var span = TimeSpan.FromSeconds(seconds);

                transform.Child<Text>("timer", true)?.SetText(
                string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds));
            }
        }

        public void ShowBadge(int badge)
        {
            // Any count above 0 shows the badge and writes the count into its "count" text.
            transform.Child<Image>("Badge", true)?.gameObject.SetActive(badge > 0);
            transform.Child<Image>("Badge", true)?.gameObject.SetActive(badge > 0);
            transform.Child<Image>("Badge", true)?.transform.Child<Text>("count", true)?.SetText(badge.ToString());
        }

        public void ToggleByAutoMode(bool skippingNow) {
			Toggle automode = this.GetElement<Toggle>(TOG_AUTO_MODE);

            // While skipping, every button is hidden except one named like the auto mode toggle;
            // nothing changes if that toggle is not found.
            if (skippingNow){
                if (automode)
				this.GetElements<Button>().ForEach( B => 
					B.gameObject.SetActive(!automode || B.name == automode.name));
            }
			else
			{
                // When skipping stops, all toggles are switched off and every button is shown
                // again.
                this.GetElements<Toggle>().ForEach( T => T.isOn = false);
				this.GetElements<Button>().ForEach( B => 
					B.gameObject.SetActive(true));
			}
		}

		public bool visible{
			set{
                this._visible = value;
                // The flag and the object's active state are set together, so visible matches what
                // this class last set.
                gameObject.SetActive(value);
			}
			get {
                return this._visible;
            }
		}

        private bool _visible;

        public void Tap()
        {
			if (Animator == null) return;
            // Setting one trigger resets the other, so only the latest of tap and next is pending.
            Animator.SetTrigger("tap");
            Animator.ResetTrigger("next");
        }

        public void Next()
        {
            if (Animator == null) return;
            Animator.ResetTrigger("tap");
            Animator.SetTrigger("next");
        }
        
        
        private const string TOG_AUTO_MODE = "TogOnAutoMode";
        
        public void OnMenu(){
            GameUIManager.ShowModal(ModalName.MODAL_GAME_COMMON_MENU);
			// The menu modal is opened first, then the tap trigger is played.
			Tap();
        }

        public void OnHome(){
            SingletonMonoBehaviour<GameManager>.Instance.BackToHome();
        }
        
        public void OnStory(){
            SingletonMonoBehaviour<GameUIManager>.Instance.ShowStoryLog();
        }
        
        /// <summary>
        /// Fast forward uses Auto and auto mode uses AutoNormal; switching either off calls
        /// AutoStop.
        /// </summary>
        public void OnFastFoward(bool active){
            if(active)
                SingletonMonoBehaviour<GameManager>.Instance.Auto();
            else
                SingletonMonoBehaviour<GameManager>.Instance.AutoStop();
        }
        
        public void OnAutoMode(bool active){
            if(active)
                SingletonMonoBehaviour<GameManager>.Instance.AutoNormal();
            else
                SingletonMonoBehaviour<GameManager>.Instance.AutoStop();
        }

        public void OnVideoBonus()
        {
            if (SingletonMonoBehaviour<UserDataManager>.Instance.IsVideoBonusAvailable())
            {
                // Unity Ads is tried first; otherwise the first mediation from GetMediations with
                // a video ready is used, and if none is ready nothing plays.
                var media = AdManager.MEDIATION.UNITYADS;
                var mediations = SingletonMonoBehaviour<AdManager>.Instance.GetMediations();

                if (!SingletonMonoBehaviour<AdManager>.Instance.IsRewardedVideoAvailable(media))
                {
                    media = AdManager.MEDIATION.NONE;
                    foreach (var m in mediations)
                    {
                        if (SingletonMonoBehaviour<AdManager>.Instance.IsRewardedVideoAvailable(m))
                        {
                            media = m;
                            break;
                        }
                    }
                }

                if (media != AdManager.MEDIATION.NONE)
                    PlayVideo(media);
            }
        }

        public async void PlayVideo(AdManager.MEDIATION media)
        {
            var isSuccess = false;
            var isWaiting = true;

            int bonus = SingletonMonoBehaviour<UserDataManager>.Instance.VideoBonus;

            // The message shows the bonus amount through the I18N format string. The first
            // callback plays the video: success marks the reward and ends the wait, while failure
            // shows a network error that ends the wait when closed. The second callback ends the
            // wait with no reward.
            GlobalSceneManager.ShowMessageModal(
                string.Format(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("GET_ADBONUS_POINT"), bonus),
                "",
                () => SingletonMonoBehaviour<AdManager>.Instance.ShowRewardedVideo(media,
                () => { isSuccess = true; isWaiting = false; },
                () => GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("NETWORK_DEFAULT_ERROR"), "", () =>isWaiting = false)),
                () => isWaiting = false,
                true);

            // Waits until one of the callbacks above clears isWaiting.
            await new UnityEngine.WaitUntil(() => !isWaiting);

            // The bonus is requested from the server only after the video reported success; both
            // result callbacks are empty.
            if (isSuccess)
                SingletonMonoBehaviour<ApiManager>.Instance.RequestVideoBonus(() => { }, () => { });
        }
        
        public void OnInGameMenu(){
            ModalGameCommonMenu.Show();
        }
        
    }
}
