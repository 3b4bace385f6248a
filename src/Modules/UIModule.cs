/*
 * Maps dialogue and screen-effect commands onto the game UI. Permanent state holds speaker, text
 * and visibility flags; ApplyState pushes each one only when it differs from the applied copy and
 * then records it, so applying the same state twice changes nothing. Immediate state holds
 * one-shot events (popup, fade, flash, quake and a text-animation restart) that ApplyState fires
 * each time it runs. A popup keeps IsReady false until the modal's callback runs, or Force or Init
 * clear the flag. Speaker names pass through a nickname table read lazily from the "canvas" text
 * resource.
 */
using QuavoTo.V1;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace QuavoTo{
	public class UIModule : ModuleBase<UIModule>{

		class PermanentState : SceneStateManager.StatePrototype {
			public string GetName() { return "ui"; }
			public string speakerName;
			public string text;
			/// <summary>
			/// The text box starts hidden until a content command shows it.
			/// </summary>
			public bool textHidden = true;
			public bool uiHidden;
		}
		class ImmediateState : SceneStateManager.StatePrototype {
			public string GetName() { return "ui"; }
			public bool restartTextAnimation;
			public PopupEvent popup;
			public FadeScreenUI.FADE_TYPE? fade;
			public bool flash;
			public Vector3 flashColor = Vector3.one;
			public QuakeEvent quake;

			public class PopupEvent {
				public string title;
				public string content;
			}
			public class QuakeEvent {
				public CameraManager.QUAKE_TYPE type;
				public float duration, strength;
				public QuakeEvent() {
					this.type = CameraManager.QUAKE_TYPE.HORIZONTAL;
					this.duration = this.strength = 0.3f;
				}
			}
		}


		#region Command implementations

		public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine){
			switch (name) {
			case "content":
				// Indexes args[0] and args[1] without a count check, so content needs at least two
				// arguments.
				state.Permanent<PermanentState>().speakerName = args[0];
				state.Permanent<PermanentState>().text = args[1];
				state.Permanent<PermanentState>().textHidden = false;
				state.Immediate<ImmediateState>().restartTextAnimation = true;
				break;
			case "hide_text":
				// With no argument the text is hidden; an argument that is not a bool parses as
				// false and shows it.
				state.Permanent<PermanentState>().textHidden = args.Count > 0 ? ParseBool(args[0], false) : true;
				break;
			case "hide_ui":
				state.Permanent<PermanentState>().uiHidden = args.Count > 0 ? ParseBool(args[0], false) : true;
				break;
			case "popup": {
					// Takes title and content positionally or as "title:" and "content:" pairs; a
					// missing one stays null. Only this command calls
					// SceneStateManager.RequestApply.
					var named = NamedArgs(args, 0, "title", "content");
					var popup = new ImmediateState.PopupEvent();
					named.TryGetValue("title", out popup.title);
					named.TryGetValue("content", out popup.content);
					state.Immediate<ImmediateState>().popup = popup;
					SceneStateManager.RequestApply();
				}
				break;
			case "flash": {
					// Channels not given stay 1: args ["1","0"] give (1,0,1), while a given
					// channel that fails to parse becomes 0.
					Vector3 c = Vector3.one;
					foreach (var a in NamedArgs(args, 0, "r", "g", "b")) {
						switch (a.Key) {
						case "r": c.x = ParseFloat(a.Value, 0); break;
						case "g": c.y = ParseFloat(a.Value, 0); break;
						case "b": c.z = ParseFloat(a.Value, 0); break;
						}
					}
					state.Immediate<ImmediateState>().flash = true;
					state.Immediate<ImmediateState>().flashColor = c;
				}
				break;
			case "fadein":
				state.Immediate<ImmediateState>().fade = FadeScreenUI.FADE_TYPE.IN;
				break;
			case "fadeout":
				state.Immediate<ImmediateState>().fade = FadeScreenUI.FADE_TYPE.OUT;
				break;
			case "quake": {
					var quake = new ImmediateState.QuakeEvent();
					// Fewer than three arguments keep the 0.3 duration and strength and horizontal
					// type. Any "v" in the second argument selects PORTRAIT; Convert.ToSingle
					// throws on text that is not a number, as in ["0.5","v","x"].
					if (args.Count > 2) {
						quake.duration = Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
						quake.type = (args[1].Contains("v") ? CameraManager.QUAKE_TYPE.PORTRAIT : CameraManager.QUAKE_TYPE.HORIZONTAL);
						quake.strength = Convert.ToSingle(args[2], CultureInfo.InvariantCulture);
					}
					state.Immediate<ImmediateState>().quake = quake;
				}
				break;
			default: return false;
			}
			return true;
		}

		#endregion Command implementations

		#region State

		/// <summary>
		/// Null means not loaded yet; Init resets it so the next speaker change reads the resource
		/// again.
		/// </summary>
		Dictionary<string, string> m_legacyNicknames;

		/// <summary>
		/// Clears the popup wait so IsReady turns true even if the modal is still open.
		/// </summary>
		public override void Force(bool playing) {
			if (m_busyMsgBox){
				m_busyMsgBox = false;
			}
		}

		public override void Init() {
			m_busyMsgBox = false;
			m_legacyNicknames = null;
		}

		bool m_busyMsgBox;
		public override bool IsReady() { return !m_busyMsgBox; }

		void LoadLegacyNicknames(){
			// Assigned before any check, so a missing resource or bad XML leaves an empty table
			// that is not reloaded until Init.
			m_legacyNicknames = new Dictionary<string, string>();
			var xmlstr = ResourcesProvider.LoadText("canvas");
			if (string.IsNullOrEmpty(xmlstr))
				return;
			var doc = new XmlDocument();
			try{
				doc.LoadXml(xmlstr);
				var node = doc.DocumentElement;
				if (node == null || node.Name != "canvas")
					return;
				// Only direct <character> children of a <canvas> root count, and both attributes
				// must be non-empty; a repeated name keeps its last nickname. Entries read before
				// an XmlException stay in the table.
				foreach (XmlElement el in node.SelectNodes("character")) {
					var name = el.GetAttribute("name");
					var nickname = el.GetAttribute("nickname");
					if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(nickname))
						m_legacyNicknames[name] = nickname;
				}
			}catch(XmlException){
			}
		}

		public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_){
			var s = state_.Permanent<PermanentState>();
			var a = applied_.Permanent<PermanentState>();
			if (!String.Equals(s.text, a.text)) {
				// A null text reaches the UI as an empty string.
				var text = GameManager.ReplacePlayerName(s.text);
				GameUIManager.Instance.ChangeText(text != null ? text : "", true);
				a.text = s.text;
			}
			if (!String.Equals(s.speakerName, a.speakerName)) {
				var speaker = s.speakerName;
				string nickname = null;
				if (m_legacyNicknames == null) {
					LoadLegacyNicknames();
				}
				// A null or empty speaker goes to the UI unchanged. Otherwise a nickname replaces
				// the name before player-name substitution: "Ann" with nickname "Annie" shows
				// ReplacePlayerName("Annie").
				if (!string.IsNullOrEmpty(s.speakerName))
				{
					m_legacyNicknames.TryGetValue(s.speakerName, out nickname);
					speaker = GameManager.ReplacePlayerName(nickname != null ? nickname : speaker);
				}
				GameUIManager.Instance.ChangeSpeakerText(speaker);
				a.speakerName = s.speakerName;
			}
			if (s.textHidden != a.textHidden){
				GameUIManager.Instance.TextBoxHidden = s.textHidden;
				a.textHidden = s.textHidden;
			}
			if (s.uiHidden != a.uiHidden){
				GameUIManager.Instance.UIHidden = s.uiHidden;
				a.uiHidden = s.uiHidden;
			}
			var immediate = state_.Immediate<ImmediateState>();
			if (immediate.popup != null){
				// The flag is set before the modal opens and is cleared only by its close
				// callback.
				m_busyMsgBox = true;
				GameUIManager.Instance.ShowMessageModal(immediate.popup.content, immediate.popup.title, () => { m_busyMsgBox = false; }, null, true);
			}
			if (immediate.fade.HasValue){
				// Fades from commands always take 0.5 and use black.
				GameUIManager.Instance.FadeScreen.Fade(immediate.fade.Value, 0.5f, null, FadeScreenUI.FADE_COLOR.BLACK);
			}
			if (immediate.flash){
				GameUIManager.Instance.FadeScreen.Flash(immediate.flashColor, null);
			}
			if (immediate.quake != null) {
				CameraManager.Instance.Quake(immediate.quake.duration, immediate.quake.type, immediate.quake.strength);
			}
			// Runs after any text change above, so the animation restarts on the new text.
			if (immediate.restartTextAnimation) {
				GameUIManager.Instance.RestartTextAnimation();
			}
		}
		#endregion

		public override void StateFromJSON(string json, SceneStateManager.State state){
			state.permanent.FromJson<PermanentState>(json);
			state.immediate.FromJson<ImmediateState>(json);
		}
	}
}
