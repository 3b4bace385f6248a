/*
 * Builds the in-game settings panel. On Init it wires every child Slider and Button, then loads
 * the current audio volumes, dialog box alpha and auto mode speed into sliders matched by
 * GameObject name. Slider moves go through onSliderChange, which applies each value at once and
 * copies it into the user's local data. Button clicks go through onBtnClick, which calls a private
 * method named after the button. Settings are written to storage only when the panel leaves
 * through Close or Home, and the static Show loads the prefab under the in-game modal container or
 * the general canvas and attaches this component.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace QuavoTo
{
	/// <summary>
	/// InGame settings modal.
	/// </summary>
	public class InGameSettingsModal : GNUIModal
	{
        /// <summary>
        /// Slider and button lookups compare these strings with GameObject names exactly, so
        /// renaming a child in the prefab disconnects it without any error.
        /// </summary>
        const string SLD_MAIN_VOLUME = "MainVolume";
        const string SLD_BGM_VOLUME = "BGMVolume";
        const string SLD_SFX_VOLUME = "SFXVolume";
        const string SLD_VOICE_VOLUME = "VoiceVolume";
        const string SLD_BCKG_ALPHA = "TextBackgroundAlpha";
        const string SLD_AUTO_MODE_SPEED = "AutoModeSpeed";
        const string BTN_BLOCK = "block";

        Button BtnBlock;

        public override void Init ()
		{
            base.Init();
            LoadUI();
		}

        /// <summary>
        /// Setups a UI.
        /// </summary>
		private void LoadUI()
        {
            // fill sliders
            Slider[] sliders = gameObject.GetComponentsInChildren<Slider>();
            // Listeners are added before the initial values below are assigned. In Unity, setting
            // Slider.value to a different number raises onValueChanged, so each assignment also
            // runs onSliderChange and writes the same value back.
            sliders.ForEach((slider) =>
            {
                slider.onValueChanged.AddListener((float a) => { 
                    onSliderChange(slider);
                });
            });

            // fill buttons
            Button[] buttons = gameObject.GetComponentsInChildren<Button>();
            // Each button found here goes to onBtnClick, which decides from the button's name
            // whether a method is called.
            buttons.ForEach((button) =>
            {
                button.onClick.AddListener(() =>
                {
                    onBtnClick(button);
                });
            });


            Slider sldMaster = sliders.ToList().Find(slider => slider.name == SLD_MAIN_VOLUME);
            if (sldMaster != null)
                sldMaster.value = AudioManager.GetVolume(AudioGroup.GroupType.Master);

            Slider sldBGM = sliders.ToList().Find(slider => slider.name == SLD_BGM_VOLUME);
            if (sldBGM != null)
                sldBGM.value = AudioManager.GetVolume(AudioGroup.GroupType.BGM);

            // The voice slider shows the stored voice volume divided by 2.5; for example, a stored
            // 2.0 shows as 0.8. onSliderChange multiplies it back by 2.5.
            Slider sldVoice = sliders.ToList().Find(slider => slider.name == SLD_VOICE_VOLUME);
            if (sldVoice != null)
                sldVoice.value = AudioManager.GetVolume(AudioGroup.GroupType.VOICE) / 2.5f;

            Slider sldSFX = sliders.ToList().Find(slider => slider.name == SLD_SFX_VOLUME);
            if (sldSFX != null)
                sldSFX.value = AudioManager.GetVolume(AudioGroup.GroupType.SFX);

            Slider sldBckgAlpha = sliders.ToList().Find(slider => slider.name == SLD_BCKG_ALPHA);
            if (sldBckgAlpha != null)
                sldBckgAlpha.value = SingletonMonoBehaviour<GameUIManager>.Instance.GameText.dialogBoxAlpha;

            Slider sldAutoModeSpeed = sliders.ToList().Find(slider => slider.name == SLD_AUTO_MODE_SPEED);
            if (sldAutoModeSpeed != null)
                sldAutoModeSpeed.value = SingletonMonoBehaviour<GameManager>.Instance.GetAutoModeSpeed();

            // The block button closes the panel, which also saves the settings; if no child of
            // that name exists, nothing is wired.
            BtnBlock = this.transform.Child<Button>(BTN_BLOCK);
            if (BtnBlock)
                BtnBlock.onClick.AddListener(Close);
        }

        /// <summary>
        /// click event handler on button.
        /// </summary>
        /// <param name="btn">Button</param>
        private void onBtnClick(Button btn)
        {
            // The punch animation plays for every button, even one whose name does not start with
            // Btn and so calls no method.
            iTween.PunchScale(btn.gameObject, new Vector3(0.8f, 0.5f, 0.0f), 0.4f);
            // Names are mapped to methods by dropping the Btn prefix, so BtnHome invokes Home and
            // BtnClose invokes Close. This goes through Unity's Invoke by method name, so the
            // handlers can stay private but must keep names that match the prefab.
            if (btn.name.Left(3) == "Btn")
            {
                Invoke(btn.name.Substring(3), 0);
            }
        }

        /// <summary>
        /// Raises the slider change event.
        /// </summary>
        /// <param name="slider">Slider.</param>
        private void onSliderChange(Slider slider)
        {
            // Each branch applies the value to the running game and also copies it into UserLocal.
            // Nothing is persisted until SaveUserLocalData runs in Close or Home.
            if (slider.name == SLD_MAIN_VOLUME)
            {
                AudioManager.SetVolume(AudioGroup.GroupType.Master, slider.value);
                SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.MainVolume = slider.value;
            }
            else if (slider.name == SLD_BGM_VOLUME)
            {
                AudioManager.SetVolume(AudioGroup.GroupType.BGM, slider.value);
                SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.BGMVolume = slider.value;
            }
            else if (slider.name == SLD_VOICE_VOLUME)
            {
                // The voice value is scaled by 2.5 before it is applied and stored; for example, a
                // slider at 0.4 sets a voice volume of 1.0.
                float vc = slider.value * 2.5f;
                AudioManager.SetVolume(AudioGroup.GroupType.VOICE, vc);
                SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.VoiceVolume = vc;
            }
            else if (slider.name == SLD_SFX_VOLUME)
            {
                AudioManager.SetVolume(AudioGroup.GroupType.SFX, slider.value);
                SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.SFXVolume = slider.value;
            }
            else if (slider.name == SLD_AUTO_MODE_SPEED)
            {
                // Unlike the other sliders, the auto mode speed is only handed to GameManager and
                // is not copied into UserLocal here.
                AutoModeSpeed(slider.value);
            }
            else if (slider.name == SLD_BCKG_ALPHA)
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.GameText.dialogBoxAlpha = slider.value;
                SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.DialogBoxAlpha = slider.value;
            }
        }

		private void Close()
		{
            // Saves before hiding, so the slider changes made in this panel are persisted.
            SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
            this.Hide();
  		}

		private void Home()
		{
			// Saves first, because returning home leaves this panel without passing through Close.
			SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
			SingletonMonoBehaviour<GameManager>.Instance.BackToHome();
        }

        private void AutoModeSpeed(float percent)
        {
            SingletonMonoBehaviour<GameManager>.Instance.SetAutoSpeed(percent);
        }


        public static void Show()
		{
			// The parent is chosen when Show is called. The same IsInGame flag is read again when
			// the prefab finishes loading, to pick which manager shows the modal.
			var parent = SingletonMonoBehaviour<GameManager>.Instance.IsInGame ? SingletonMonoBehaviour<GameUIManager>.Instance.ModalWrap : SingletonMonoBehaviour<UIManager>.Instance.m_CanvasObj;
			PrefabManager.LoadPrefab(ModalName.MODAL_GAME_SETTING , parent, instance => {
                var modal = instance.AddComponent<InGameSettingsModal>();
				if(SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
				{
					GameUIManager.ShowModal(modal);
				}
				else
				{
					UIManager.ShowModal(modal);
				}
			});
		}

	}
}
