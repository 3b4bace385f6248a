/*
 * Plays music, an ambient loop, voices and sound effects from scene state. Commands fill two parts
 * of the state: permanent fields for the music, ambient track and fade time, which ApplyState
 * compares with the applied copy so a track only changes when its name changes; and immediate
 * lists and stop flags, which ApplyState acts on each time it runs. Init must run before
 * ApplyState, since it creates the three clip caches that every load goes through. With
 * useExternalPlayer set, ApplyState still records the applied names but skips the play and load
 * calls.
 */
using QuavoTo.V1;
using System;
using UnityEngine;
using System.Collections.Generic;
using NAudio.Wave;

namespace QuavoTo {
	public class SoundModule : ModuleBase<SoundModule>{
		/// <summary>
		/// Limits handed to each SharedSounds cache.
		/// </summary>
		static readonly int BGMCacheCount = 3;
		static readonly int SFXCacheCount = 5;
		static readonly int VoicesCount = 1;
		static readonly float SeStopFade = 0.5f;
		static readonly float BGMFade = 0.5f;
		static readonly float AmbFade = 0.5f;
		public static bool useExternalPlayer = false;

		/// <summary>
		/// Ambient plays in the SFX group but on its own channel, so stopping the sfx channel does
		/// not end it.
		/// </summary>
		static string ambChannel = "ambient";
		static string bgmChannel = "music";
		static string voiceChannel = "voice";
		static string seChannel = "sfx";

		SharedSounds m_sharedBgm;
		SharedSounds m_sharedSfx;
		SharedSounds m_sharedVoices;

		class PermanentState : SceneStateManager.StatePrototype {
			public string GetName() { return "sound"; }
			public string bgm;
			public string ambient;
			public bool bgmLoop = true;
			public float bgmFadeTime = BGMFade;
		}
		class ImmediateState : SceneStateManager.StatePrototype {
			public string GetName() { return "sound"; }
			public List<string> voices = new List<string>();
			public bool voiceStop = false;
			public List<string> soundEffects = new List<string>();
			public bool soundEffectsStop = false;
		}

		/// <summary>
		/// Caches are created only when missing, so calling Init again keeps loaded clips.
		/// </summary>
		public override void Init(){
			if (m_sharedBgm == null) {
				m_sharedBgm = new SharedSounds();
				m_sharedBgm.LimitCount = BGMCacheCount;
			}
			if (m_sharedSfx == null) {
				m_sharedSfx = new SharedSounds();
				m_sharedSfx.LimitCount = SFXCacheCount;
			}
			if (m_sharedVoices == null) {
				m_sharedVoices = new SharedSounds();
				m_sharedVoices.LimitCount = VoicesCount;
			}
		}

		#region Command implementations

		/// <summary>
		/// bgm or ambient without an argument sets null, which ApplyState treats as a stop. se and
		/// voice with an empty argument queue nothing but still count as handled.
		/// </summary>
		public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine){
			switch (name) {
			case "bgm_fade_time":
				state.Permanent<PermanentState>().bgmFadeTime = args.Count > 0 ? ParseFloat(args[0], BGMFade) : BGMFade;
				break;
			case "ambient":
				state.Permanent<PermanentState>().ambient = args.Count > 0 ? args[0] : null;
				break;
			case "bgm":
				state.Permanent<PermanentState>().bgm = args.Count > 0 ? args[0] : null;
				break;
			case "se": if (args.Count > 0 && !string.IsNullOrEmpty(args[0])) state.Immediate<ImmediateState>().soundEffects.Add(args[0]); break;
			// Clearing drops effects queued earlier in the same state, so only effects added after
			// se_stop play once the channel has been stopped.
			case "se_stop":
				state.Immediate<ImmediateState>().soundEffects.Clear();
				state.Immediate<ImmediateState>().soundEffectsStop = true;
				break;
			case "voice": if (args.Count > 0 && !string.IsNullOrEmpty(args[0])) state.Immediate<ImmediateState>().voices.Add(args[0]); break;
			case "voice_stop":
				state.Immediate<ImmediateState>().voices.Clear();
				state.Immediate<ImmediateState>().voiceStop = true;
				break;
			default: return false;
			}
			return true;
		}

		#endregion Command implementations

		#region JSON

		public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_){
			var s = state_.Permanent<PermanentState>();
			var a = applied_.Permanent<PermanentState>();
			if (s.bgmLoop != a.bgmLoop) {
				a.bgmLoop = s.bgmLoop;
			}
			if (!String.Equals(s.ambient, a.ambient)) {
				if (!string.IsNullOrEmpty(s.ambient)) {
					if (!useExternalPlayer){
						// Ambient clips are loaded through the music cache.
						var clip = m_sharedBgm.Load(s.ambient);
						if (clip != null)
							AudioManager.Play(clip, ambChannel, AudioManager.PlayMode.REPEAT, AudioGroup.GroupType.SFX, AmbFade);
						else
							AudioManager.Stop(AudioGroup.GroupType.SFX, ambChannel, 0);
					}
				} else {
					if (!useExternalPlayer)
						AudioManager.Stop(AudioGroup.GroupType.SFX, ambChannel, 0);
				}
				// The applied name is recorded even when the clip failed to load or playback was
				// skipped, so it is not retried until the name changes.
				a.ambient = s.ambient;
			}
			if (!String.Equals(s.bgm, a.bgm)) {
				if (!string.IsNullOrEmpty(s.bgm)) {
					if (!useExternalPlayer){
						var clip = m_sharedBgm.Load(s.bgm);
						if (clip != null)
							AudioManager.Play(clip, bgmChannel, AudioManager.PlayMode.REPEAT, AudioGroup.GroupType.BGM, s.bgmFadeTime);
						else
							AudioManager.Stop(AudioGroup.GroupType.BGM, bgmChannel, s.bgmFadeTime);
					}
				} else {
					if (!useExternalPlayer)
						AudioManager.Stop(AudioGroup.GroupType.BGM, bgmChannel, s.bgmFadeTime);
				}
				a.bgm = s.bgm;
			}

			var immediate = state_.Immediate<ImmediateState>();
			if (immediate.voiceStop){
				AudioManager.Stop(AudioGroup.GroupType.VOICE, voiceChannel, 0);
			}
			// Any new voice first stops the voice channel, then all voices queued in this state
			// are added on top of each other.
			if (immediate.voices.Count > 0 || immediate.voiceStop){
				AudioManager.Stop(AudioGroup.GroupType.VOICE, voiceChannel, 0);
			}
			foreach (var v in immediate.voices) {
				if (!useExternalPlayer)
					AudioManager.Play(m_sharedVoices.Load(v), voiceChannel, AudioManager.PlayMode.ADD, AudioGroup.GroupType.VOICE, 0);
			}
			if (immediate.soundEffectsStop){
				if (!useExternalPlayer)
					AudioManager.Stop(AudioGroup.GroupType.SFX, seChannel, 0);
			}
			foreach (var e in immediate.soundEffects) {
				if (!useExternalPlayer)
					AudioManager.Play(m_sharedSfx.Load(e), seChannel, AudioManager.PlayMode.ADD, AudioGroup.GroupType.SFX, 0);
			}
		}
		#endregion

		/// <summary>
		/// The same JSON text fills both the permanent and the immediate part.
		/// </summary>
		public override void StateFromJSON(string json, SceneStateManager.State state){
			state.permanent.FromJson<PermanentState>(json);
			state.immediate.FromJson<ImmediateState>(json);
		}
	}
}
