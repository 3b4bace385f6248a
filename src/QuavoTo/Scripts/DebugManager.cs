/*
 * Hosts debug-only switches and actions on a singleton component: a debug-info flag honoured only
 * in debug builds, a check for files under a local override root, a cache wipe, and server
 * commands that grant currency or reset progress. Each server command shows the loading overlay
 * before its ApiManager request and hides it in both callbacks, so the overlay clears whether the
 * request succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using QuavoTo;

namespace QuavoTo {
	public class DebugManager : SingletonMonoBehaviour<DebugManager> {
		/// <summary>
		/// When non-empty, IsOverridable matches against these entries instead of checking the
		/// disk.
		/// </summary>
		public List<string> OverrideFiles = new List<string>();
		/// <summary>
		/// Fields mirror the message, stack trace and type arguments Unity passes to a log handler,
		/// plus a timestamp.
		/// </summary>
		public struct LogMessage {
			
			public DateTime date;
			public string logStr;
			public string stackStr;
			public LogType logType;
		}
		public static List<LogMessage> logMessages = new List<LogMessage>();

		public bool usePlatformLogin = false;
		
		//////////////////---------------------------------------------

		public bool IsDebugBuild {
			get {
				return Debug.isDebugBuild;
			}
		}

		/// <summary>
		/// The stored flag only counts in a debug build; in a release build this reads false even
		/// after being set to true.
		/// </summary>
		public bool ShowDebugInfo {
			get {
				return showDebugInfo && IsDebugBuild;
			}
			set {
				showDebugInfo = value;
			}
		}

		public bool ExportCurrentDrama {
			get {
				return false;
			}
			set {
				exportCurrentDrama = value;
			}
		}

		public bool ResourcesOverride {
			get {
				return false;
			}
			set {
				resourcesOverride = value;
			}
		}

		private const string OverrideRoot = "LocalOverload";

		[SerializeField]
		private bool showDebugInfo = false;
		[SerializeField]
		private bool exportCurrentDrama = false;
		[SerializeField]
		private bool resourcesOverride = false;
		
		void Start() {
		}

		public void InitOverride(string packagename) {
		}

		public void RefreshOverride(string packagename) {
		}

		/// <summary>
		/// Puts the relative path under LocalOverload and then the package name, e.g. ("main",
		/// "ui/a.png") combines LocalOverload, main and ui/a.png through FileUtil.CombinePath.
		/// </summary>
		public string getOverridablePath(string packagename, string path) {
			return FileUtil.CombinePath(OverrideRoot, packagename, path);
		}

		public bool IsOverridable(string packagename, string path) {
			if (ResourcesOverride) {
				var overridePath = getOverridablePath(packagename, path);
				FileUtil.CreateDirectoryIfNotExist(overridePath);
				// A non-empty OverrideFiles list takes priority: the answer comes from a substring
				// match of path against its entries, and the file on disk is not consulted.
				if (OverrideFiles.Count > 0) {
					return OverrideFiles.Any(F => F.Contains(path) || F.Contains(path));
				}
				else return File.Exists(overridePath);
			}
			return false;
		}

		void OnEnable() {
			Application.logMessageReceivedThreaded += HandleLog;
		}
    
		void HandleLog(string logStr, string stackStr, LogType logType) {
		}

		/// <summary>
		/// Must be run with StartCoroutine; the half-second wait keeps the loading overlay up
		/// briefly after the delete before it is hidden.
		/// </summary>
		public System.Collections.IEnumerator DeleteCache() {
			GNUIBase loading = GlobalSceneManager.ShowLoading(true);
			FileUtil.Delete(FileIOManager.TemporaryCachePath);
			yield return new WaitForSeconds(0.5f);
			if(loading != null) loading.Hide();
		}

	public void RunOnLocalServer() {
	}

		//---ここからゲーム内関数
		// ruby TICKET POINT の付与
		//validation
		private Func<string, bool> validateInt = (value) => {
		  int i;
		  // Accepts only strings that parse as an int above zero: "5" passes, while "0", "-3" and
		  // "abc" fail.
		  return int.TryParse( value, out i ) && i > 0;
		};
			
		public void AddRubies() {
			// Parses the input again and skips the grant when it is not an int; the positive check
			// is left to the modal's validator.
			Action<string> cbOK = delegate(string value){
				int count;
				if(int.TryParse( value, out count )) {
					GNUIBase loading = GlobalSceneManager.ShowLoading(true);
					SingletonMonoBehaviour<ApiManager>.Instance.RequestDebugAssetGrant(ASSET.RUBY, count, delegate() {
						if(loading != null) loading.Hide();
					}, delegate() {
						if(loading != null) loading.Hide();
					});
				}
			};
			// In game, the modal receives its callback and validator through a dictionary keyed
			// "cbOk" and "validateFunc"; outside it, the prompt label, callback and validator are
			// passed as arguments.
			if(GameManager.Instance.IsInGame) {
				var parameters = new Dictionary<string,object>();
				parameters.Add("cbOk",cbOK);
				parameters.Add("validateFunc",validateInt);
				GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, parameters);
			//input to game
			} else {
				UIManager.ShowInputModal("付与するRuby数", cbOK, validateInt);
			}
		}
		
		/// <summary>
		/// Same flow as AddRubies but grants ASSET.TICKET.
		/// </summary>
		public void AddTickets() {
			Action<string> cbOK = delegate(string value){
				int count;
				if(int.TryParse( value, out count )) {
					GNUIBase loading = GlobalSceneManager.ShowLoading(true);
					SingletonMonoBehaviour<ApiManager>.Instance.RequestDebugAssetGrant(ASSET.TICKET, count, delegate() {
						if(loading != null) loading.Hide();
					}, delegate() {
						if(loading != null) loading.Hide();
					});
				}
			}; 
			if(GameManager.Instance.IsInGame) {
				var parameters = new Dictionary<string,object>();
				parameters.Add("cbOk",cbOK);
				parameters.Add("validateFunc",validateInt);
				GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, parameters);
				//input to game
			} else {
				UIManager.ShowInputModal("付与するTicket数", cbOK, validateInt);
			}
		}
		/// <summary>
		/// Same flow as AddRubies but grants ASSET.POINT.
		/// </summary>
		public void AddPoint() {
			Action<string> cbOK = delegate(string value){
				int count;
				if(int.TryParse( value, out count )) {
					GNUIBase loading = GlobalSceneManager.ShowLoading(true);
					SingletonMonoBehaviour<ApiManager>.Instance.RequestDebugAssetGrant(ASSET.POINT, count, delegate() {
						if(loading != null) loading.Hide();
					}, delegate() {
						if(loading != null) loading.Hide();
					});
				}
			}; 
			if(GameManager.Instance.IsInGame) {
				var parameters = new Dictionary<string,object>();
				parameters.Add("cbOk",cbOK);
				parameters.Add("validateFunc",validateInt);
				GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, parameters);
			//input to game
			} else {
				UIManager.ShowInputModal("付与するPoint数", cbOK, validateInt);
			}
		}



		//キャラのフラグ、進度リセット
		public void InitFlag() {
			// Only the success path reloads the login scene; on failure the overlay is hidden and
			// the current scene stays.
			GNUIBase loading = GlobalSceneManager.ShowLoading(true);
			SingletonMonoBehaviour<ApiManager>.Instance.RequestDebugInit(delegate() {
				if(loading != null) loading.Hide();
				GlobalSceneManager.ReloadLoginScene(); //何らかのシーンに遷移しないとキャラのリストが更新されない。
			}, delegate() {
				if(loading != null) loading.Hide();
			});
		}
		//リソース系初期化アセット、ストーリーカード
		public void InitAsset() {
			// Unlike InitFlag, success does not change scene.
			GNUIBase loading = GlobalSceneManager.ShowLoading(true);
			SingletonMonoBehaviour<ApiManager>.Instance.RequestDebugAssetInit(delegate() {
				if(loading != null) loading.Hide();
			}, delegate() {
				if(loading != null) loading.Hide();
			});
		}
		//---ここまでゲーム内関数

	}
}
