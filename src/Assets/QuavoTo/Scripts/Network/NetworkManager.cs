/*
 * Gets a bearer token by posting the device's identifiers as a password grant, keeps the parsed
 * reply in oauthResponse, and sends MessagePack-encoded API requests that carry that token. Both
 * kinds of request run as coroutines started from public wrappers. They report back through
 * success and failure callbacks, and show a localized error modal unless the caller turns it off.
 * A token request must succeed before RequestMsgPack is called. A reply with status 4 starts a new
 * token request through OAuthConnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MiniJSON;
using MsgPack;
using MsgPack.Serialization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace QuavoTo
{
	public class NetworkManager : SingletonMonoBehaviour<NetworkManager>
	{
		[Serializable]
		public class OauthResponse
		{
			public int is_init;
			public string token_type;
			public int expires_in;
			public string access_token;
			public string refresh_token;
		}
		
		/// <summary>
		/// Null until a token reply has been parsed. IsAuthed tests exactly this, and
		/// RequestMsgPack reads access_token from it.
		/// </summary>
		protected OauthResponse oauthResponse;
		/// <summary>
		/// Reads through oauthResponse, so only use it once IsAuthed is true. is_init is 0 when the
		/// token reply has no is_init key.
		/// </summary>
		public bool IsInitializedUser => this.oauthResponse.is_init > 0;
		public bool IsAuthed => this.oauthResponse != null;

		public void Awake()
		{
			// A second copy of the component removes itself, so only the singleton instance keeps
			// the token state.
			if (this != SingletonMonoBehaviour<NetworkManager>.Instance)
			{
				Destroy (this);
				return;
			}
			this.oauthResponse = null;
		}

		public static string LocalIPAddress()
	    {
		    try {
		    string localIP = "0.0.0.0";
		    foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList) {
		        if (ip.AddressFamily == AddressFamily.InterNetwork) {
		            localIP = ip.ToString();
		            break;
		        }
		    }
		    return localIP;
		    
		    }catch(Exception e) {
		    	return "0.0.0.0";
		    }
	    }

		/// <summary>
		/// Keeps requesting a token until one succeeds. Each failure shows the error modal first,
		/// and closing the modal calls this method again, so cbSuccess runs at most once.
		/// </summary>
		private void OAuthConnect(Action cbSuccess)
		{
			this.OauthRequest(() => {
				if (cbSuccess != null) {
					cbSuccess();
				}
			}, () => {
				this.OAuthConnect(cbSuccess);
			});
		}
		
		public void OauthRequest(Action cbSuccess=null, Action cbFailed=null)
		{
			base.StartCoroutine (this._OauthRequest(cbSuccess, cbFailed));
		}
		
		private IEnumerator _OauthRequest(Action cbSuccess=null, Action cbFailed=null)
		{
			using (var memory = new MemoryStream()) {
				var param = new WWWForm ();
				param.AddField ("grant_type", "password");
				param.AddField ("client_id", "2" );
				param.AddField ("client_secret", "YOUR_CLIENT_SECRET");
				// Device UUID
				param.AddField ("username", DeviceUtil.GetOrCreateUUID ());
				// Device GUID
				param.AddField ("password", DeviceUtil.GetOrCreateGUID ());
				// パッケージ名
				param.AddField ("package_name", DeviceUtil.GetPackageName ());
				// アプリ識別子
				param.AddField ("app_type_id", DeviceUtil.GetAppType ());
				// scope
				param.AddField ("scope", "*");
				
				var data = param.data;
				var headers = new System.Collections.Generic.Dictionary<string, string> ();
				// When QUAVOTO_SERVER is set it replaces the default host, and "/oauth/token" is
				// appended to it.
				var server = System.Environment.GetEnvironmentVariable("QUAVOTO_SERVER");
				using var www = new WWW2(string.IsNullOrEmpty(server) ? "https://drama-api.example/oauth/token" : server + "/oauth/token", data, headers);
				yield return www.W3;
				
				// After the first yield, isDone is polled once per frame, so nothing below runs
				// until the transfer has finished.
				while (!www.isDone) {
					// progress
					yield return null;
				}
				
				// On a transport error the modal is shown first, and cbFailed runs only from the
				// modal's close callback.
				if (!string.IsNullOrEmpty (www.error)) {
					GlobalSceneManager.ShowMessageModal (MasterDataManager.Instance.I18N("NETWORK_DEFAULT_ERROR"), "", () => {
						if (cbFailed != null) {
							cbFailed ();
						}
					});
					yield break;
				}

				try {
					// An X-Status other than 1 means the grant was rejected. A reply with no
					// X-Status header is still parsed as a token. A header value that is not a
					// number throws and ends in the catch below.
					if (www.W3.responseHeaders.ContainsKey ("X-Status") && int.Parse (www.W3.responseHeaders ["X-Status"]) != 1) {
						GlobalSceneManager.ShowMessageModal (MasterDataManager.Instance.I18N("NETWORK_DEFAULT_ERROR"), "", () => {
							if (cbFailed != null) {
								cbFailed ();
							}
						});
						yield break;
					}

					this.oauthResponse = new OauthResponse ();
					var jsonContainer = (Dictionary<string, object>)Json.Deserialize (www.text);
					// Numbers go through ToString and int.Parse, so 3600 and "3600" both give
					// 3600. is_init falls back to 0 when absent, but a missing token_type,
					// expires_in, access_token or refresh_token throws into the catch.
					this.oauthResponse.is_init = jsonContainer.ContainsKey ("is_init") ? int.Parse (jsonContainer ["is_init"].ToString ()) : 0;
					this.oauthResponse.token_type = (string)jsonContainer ["token_type"];
					this.oauthResponse.expires_in = int.Parse (jsonContainer ["expires_in"].ToString ());
					this.oauthResponse.access_token = (string)jsonContainer ["access_token"];
					this.oauthResponse.refresh_token = (string)jsonContainer ["refresh_token"];

					// lang保存
					if (jsonContainer.ContainsKey ("lang")) {
						// The optional lang array is passed on to MasterDataManager as a list of
						// raw entries.
						var langs = (List<object>)jsonContainer ["lang"];
						MasterDataManager.Instance.ResponseLanguageList(langs);
					}
					// cbSuccess runs inside the try, so an exception it throws is shown as a
					// network error and cbFailed runs as well.
					if (cbSuccess != null) {
						cbSuccess ();
					}
				} catch (Exception e) {
					string stack = "" + e.Message + " Stack: " + e.StackTrace;
					GlobalSceneManager.ShowMessageModal (MasterDataManager.Instance.I18N("NETWORK_DEFAULT_ERROR"), "", () => {
						if (cbFailed != null) {
							cbFailed ();
						}
					});
				}
			}
		}
		
	public void RequestMsgPack(string url, MessagePackObject request, Dictionary<string, string> headers, Action<MessagePackObject> cbSuccess = null, Action cbFailed = null)
	{
		base.StartCoroutine (this._RequestMsgPack(url, request, headers, cbSuccess, cbFailed));
	}

	/// <summary>
	/// Packs the request to bytes, posts it with the bearer token, then handles the reply according
	/// to its X-Status header.
	/// </summary>
	private IEnumerator _RequestMsgPack(string url, MessagePackObject request, Dictionary<string, string> headers, Action<MessagePackObject> cbSuccess, Action cbFailed)
		{
			using (var memory = new MemoryStream()) {
				MessagePackSerializer.Get<MessagePackObject> ().Pack (memory, request);
				var param = memory.ToArray ();
				// The caller's dictionary is filled in place. Add throws on a duplicate key, so a
				// dictionary that already holds Content-Type, Accept or Authorization, or one
				// reused from an earlier call, fails before anything is sent. The X-ignoreError
				// and X-report flags read below come from this same dictionary and are sent as
				// headers too.
				if (headers == null) {
					headers = new System.Collections.Generic.Dictionary<string, string> ();
				}
				headers.Add ("Content-Type", "application/x-msgpack");
				headers.Add ("Accept", "application/json");
				// Needs a stored token. Until OauthRequest has succeeded, oauthResponse is null
				// and this line throws.
				headers.Add ("Authorization", "Bearer " + this.oauthResponse.access_token);

				using var www = new WWW (url, param, headers);
				while (!www.isDone) {
					yield return null;
				}

				if (!string.IsNullOrEmpty (www.error)) {
					// X-ignoreError "1" skips the modal and calls cbFailed directly.
					if (headers.ContainsKey ("X-ignoreError") && headers ["X-ignoreError"] == "1") {
						if (cbFailed != null) {
							cbFailed ();
						}
					} else {
						GlobalSceneManager.ShowMessageModal (MasterDataManager.Instance.I18N("NETWORK_DEFAULT_ERROR"), "", () => {
							if (cbFailed != null) {
								cbFailed ();
							}
						});
					}
					yield break;
				}

				// Without a success callback the reply is not examined at all: there is no status
				// handling, no modal and no error report.
				if (cbSuccess != null) {
					try {
						if (www.responseHeaders.ContainsKey ("X-Status")) {
							var status = int.Parse (www.responseHeaders ["X-Status"]);
							var message = "";
							if (status == 1) {
								// analytics disallowed
								if(www.responseHeaders.ContainsKey("X-analytics") && string.Equals(www.responseHeaders["X-analytics"], "0")){
									AnalyticsHelper.Deactivate();
								}
								// All green
								using (var responseMemory = new MemoryStream (www.bytes)) {
									// The whole body is unpacked as one MessagePack value and
									// passed to cbSuccess. An exception there or inside the
									// callback goes to the catch below.
									var responseMessagePack = MessagePackSerializer.Get<MessagePackObject> ().Unpack (responseMemory);
									cbSuccess (responseMessagePack);
								}
								yield break;
							}

							// ERROR
							if (status == 2) {
								// Request Error
								if (!headers.ContainsKey ("X-report") || ! (headers ["X-report"] == "1")) {
									SingletonMonoBehaviour<ApiManager>.Instance.RequestErrorReport (request.ToString (), www.text, null, null);
								}
								message = MasterDataManager.Instance.I18N("NETWORK_DEFAULT_ERROR");
							} else if (status == 3) {
								// 強制アップデート
								message = MasterDataManager.Instance.I18N("FORCE_UPDATE_MESSAGE");
							} else if (status == 100) {
								// メンテナンス
								message = MasterDataManager.Instance.I18N("MAINTENANCE_MESSAGE");
							} else if (status == 4) {
								// 認証エラー
								message = MasterDataManager.Instance.I18N("NETWORK_DEFAULT_ERROR");
							} else {
								// Any other status, for example 5, uses the default network
								// message.
								message = MasterDataManager.Instance.I18N("NETWORK_DEFAULT_ERROR");
							}

							// Statuses 4 and 3 always show their modal, even when X-ignoreError is
							// set. For 4 a new token is fetched first, and the modal appears only
							// after that succeeds; the original request is not sent again.
							if (status == 4) {
								this.OAuthConnect (() => {
									GlobalSceneManager.ShowMessageModal (message, "", () => {
										if (cbFailed != null) {
											cbFailed ();
										}
									});
								});
							} else if (status == 3) {
								// The store opens when the update modal is closed, before cbFailed
								// runs.
								GlobalSceneManager.ShowMessageModal (message, "", () => {
									DeviceUtil.OpenStoreUrl ();
									if (cbFailed != null) {
										cbFailed ();
									}
								});
							} else if (headers.ContainsKey ("X-ignoreError") && headers ["X-ignoreError"] == "1") {
								if (cbFailed != null) {
									cbFailed ();
								}
							} else {
								GlobalSceneManager.ShowMessageModal (message, "", () => {
									if (cbFailed != null) {
										cbFailed ();
									}
								});
							}
						} else {
							// A reply without X-Status is handled like an exception: it is
							// reported with its message and stack trace, then handled according to
							// X-ignoreError.
							throw new Exception ("Response status header not found");
						}
					} catch (System.Exception e) {
						string stack = "" + e.Message + " Stack: " + e.StackTrace;
						if (!headers.ContainsKey ("X-report") || ! (headers ["X-report"] == "1")) {
							SingletonMonoBehaviour<ApiManager>.Instance.RequestErrorReport (request.ToString (), stack, null, null);
						}
						if (headers.ContainsKey ("X-ignoreError") && headers ["X-ignoreError"] == "1") {
							if (cbFailed != null) {
								cbFailed ();
							}
						} else {
							GlobalSceneManager.ShowMessageModal (MasterDataManager.Instance.I18N("NETWORK_DEFAULT_ERROR"), "", () => {
								if (cbFailed != null) {
									cbFailed ();
								}
							});
						}
					}
				}
			}
		}
	}
}
