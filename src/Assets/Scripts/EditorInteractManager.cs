/*
 * Receives JSON command messages from an external editor, turns them into a MessageObject and
 * dispatches them by command name. Handlers cover scene state, script parsing, asset listing,
 * canvas queries, playback and input. InstantMessage is the entry point: it parses the text and
 * calls OnMessage, which returns a JSON response built by RequestResult, or an empty string when
 * no requestID was sent. Handlers share the stored manifest text, the current canvas from
 * CanvasManager and the static Shift/Ctrl flags, which EditorPreview reads through ShiftButton.
 * Scripts and manifests arrive either as resource URLs read through ResourcesProvider or as
 * Base64-encoded UTF-8 text.
 */
using LitJson;
using QuavoTo.V1;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace QuavoTo
{
    /// <summary>
    /// シーン編集支援意クラス
    /// </summary>
    public class EditorInteractManager : SingletonMonoBehaviour<EditorInteractManager>
    {
        /// <summary>Manifestファイル(XML)</summary>
        string m_manifest;

        /// <summary>ウィンドウのサイズ(UWP版デバッグ用)</summary>
        RectInt m_windowRect;
        
        /// <summary>Shiftキー押下状態</summary>
        static bool m_keyShift;

        /// <summary>Ctrlキー押下状態</summary>
        static bool m_keyCtrl;

        /// <summary>キャンバスデータ</summary>
        CanvasData m_canvas { get { return CanvasManager.Data; } }

        // event

        /// <summary>
        /// エディタモード判定
        /// </summary>
        public static bool IsInEditorMode()
        {
            return false;
        }

        /// <summary>
        /// プレビューモード判定
        /// </summary>
        public static bool IsInPreviewMode()
        {
            return false;
        }

        /// <summary>
        /// キャンバスアイテム選択時のイベント
        /// </summary>
        public static void OnCanvasSelected(string id)
        {
        }

        /// <summary>
        /// カメラ位置更新イベント(プレビュー)
        /// </summary>
        public static void OnPreviewUpdateCamPosScale(Vector2 pos, float scale)
        {
        }

        /// <summary>
        /// ノードの位置更新イベント(プレビュー)
        /// </summary>
        public static void OnPreviewUpdatePosScale(string id, Vector2 pos, float scale)
        {
        }

        /// <summary>
        /// ノードの位置更新イベント(キャンバス)
        /// </summary>
        public static void OnCanvasUpdatePosSize(string id, Vector2 pos, Vector2 size)
        {
        }

        public static void ShowLoading(bool is_loading)
        {
        }

        /// <summary>
        /// ドラマ終了通知
        /// </summary>
        public static void OnDramaFinish()
        {
        }

        /// <summary>
        /// 各種初期化
        /// </summary>
        void Awake()
        {
        }

        /// <summary>
        /// フォーカスイベント
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
        }

        /// <summary>
        /// ゲーム開始
        /// </summary>
        void Start()
        {
            // In editor mode one EditorResProvider instance replaces both the global
            // ResourcesProvider and the provider ResourceMeta uses, so both resolve resources the
            // same way, and the cursor is unlocked.
            if (IsInEditorMode())
            {
                EditorResProvider provider = new EditorResProvider();
                ResourcesProvider.provider = provider;
                ResourceMeta.SetProvider(provider);
                Cursor.lockState = CursorLockMode.None;
            }
        }

        /// <summary>
        /// メッセージ受信
        /// </summary>
        string OnMessage(MessageObject msg)
        {
            // Each argument falls back to an empty string when it is absent or not a string,
            // because GetArg returns the default on any type mismatch.
            var url = msg.GetArg<string>("url", "");
            var asset = msg.GetArg<string>("asset", "");
            var requestID = msg.GetArg<string>("requestID", "");

            // sourceURL starts as url. An asset name replaces it only if the engine's manifest
            // knows that asset; otherwise sourceURL becomes empty. For example, asset "x" missing
            // from the manifest gives "" even when url is set.
            var sourceURL = url;
            if (!string.IsNullOrEmpty(asset))
            {
                sourceURL = SingletonMonoBehaviour<GameManager>.Instance.Engine.Manifest.GetAsset(asset) == null ? "" : asset;
            }


            // Cases that break end at the generic success response after the switch; cases that
            // return build their own result or error.
            switch (msg.cmd)
            {
                //-----------------------------------------------------------------
                //シーンステート操作

                //シーンステートを取得
                case "GetSceneState":
                    // The state is inserted as raw JSON, so the result value is an object rather
                    // than a quoted string.
                    return RequestResult(requestID, result: SceneStateManager.GetState().ToJson());

                //適用シーンステートを取得
                case "GetAppliedSceneState":
                    return RequestResult(requestID, result: SceneStateManager.GetAppliedState().ToJson());

                //シーンステートをセット
                case "ApplySceneState":
                    {
                        string stateStr = msg.GetArg<string>("state", "");
                        var state = new SceneStateManager.State();
                        // With force set, an empty State is applied first so the scene is reset
                        // before the parsed state is applied on top. Without force, the parsed
                        // state goes straight to the engine.
                        bool force = msg.GetArg<bool>("force", false);
                        if (force)
                        {
                            SceneStateManager.ApplyState(GameManager.Instance.Engine, state);
                        }
                        state.FromJson(stateStr);
                        SceneStateManager.ApplyState(GameManager.Instance.Engine, state);
                    }
                    break;

                //Manifestファイルをロード
                case "LoadManifestBase64":
                    // Stores the decoded manifest for a later Start message that carries no
                    // script.
                    m_manifest = FromBase64(msg.GetArg<string>("manifest", ""));
                    break;

                //台本をパースしてJSONにする
                case "ParseScript":
                    {
                        // Source priority is inline Base64 text, then sourceURL, then url. The url
                        // branch is reached only when an asset name was given but not found in the
                        // manifest, since otherwise sourceURL already equals url.
                        string scriptText = msg.GetArg<string>("textBase64", "");
                        if (!string.IsNullOrEmpty(scriptText))
                        {
                            scriptText = FromBase64(scriptText);
                        }
                        else if (!string.IsNullOrEmpty(sourceURL))
                        {
                            scriptText = ResourcesProvider.LoadText(sourceURL);
                            if (string.IsNullOrEmpty(scriptText))
                            {
                                return RequestResult(requestID, error: "unable to read file");
                            }
                        }
                        else if (!string.IsNullOrEmpty(url))
                        {
                            scriptText = ResourcesProvider.LoadText(url);
                            if (string.IsNullOrEmpty(scriptText))
                            {
                                return RequestResult(requestID, error: "unable to read file");
                            }
                        }

                        // With no source at all, the empty text is still handed to the parser;
                        // only a null parse result is reported as an error.
                        var commands = CommandParser.Parse(scriptText);
                        if (commands == null)
                        {
                            return RequestResult(requestID, error: "unable to parse script");
                        }
                        // Builds a JSON array in which each command is wrapped in an object keyed
                        // by its runtime type name, e.g.
                        // [{"FuncCommand":{...}},{"CharacterCommand":{...}}]. TrimEnd drops the
                        // trailing comma, and an empty command list yields [].
                        string r = "[";

                        foreach (var c in commands)
                        {
                            r += "{\"" + c.GetType().Name + "\":" + JsonHelper.ToJson(c) + "},";
                        }

                        return RequestResult(requestID, result: r.TrimEnd(',') + "]");
                    }

                // スクリプト/シーンステート から必要なアセットの一覧を取得
                case "GetAssetsList":
                    {
                        // A scriptURL takes precedence over scriptBase64; an empty or unreadable
                        // script is rejected before parsing.
                        var scriptURL = msg.GetArg<string>("scriptURL", "");
                        var str = string.IsNullOrEmpty(scriptURL) ? FromBase64(msg.GetArg<string>("scriptBase64", "")) : ResourcesProvider.LoadText(scriptURL);
                        if (string.IsNullOrEmpty(str))
                        {
                            return RequestResult(requestID, error: "Invalid args");
                        }

                        var commands = CommandParser.Parse(str);
                        if (commands == null)
                        {
                            return RequestResult(requestID, error: "unable to parse script");
                        }

                        // Defaults to the currently loaded canvas. A canvasURL loads a separate
                        // CanvasData instead, and a failed load is reported as Canvas not found
                        // rather than falling back to the current canvas.
                        var canvas = m_canvas;
                        var canvasURL = msg.GetArg<string>("canvasURL", "");
                        if (!string.IsNullOrEmpty(canvasURL))
                        {
                            canvas = new CanvasData();
                            if (!canvas.Load(canvasURL))
                            {
                                canvas = null;
                            }
                        }

                        if (canvas == null)
                        {
                            return RequestResult(requestID, error: "Canvas not found");
                        }

                        // コマンド情報を解析し、アセット情報を取得

                        List<string> urls = new List<string>();
                        // urls collects asset paths for the result. includeSceneIDs collects
                        // canvas node ids whose own asset lists are expanded after the command
                        // scan.
                        List<string> includeSceneIDs = new List<string>();

                        // Adds an item only when it is non-empty and not yet present, so both
                        // lists keep first-seen order without duplicates; Contains is a linear
                        // scan.
                        Action<string, List<string>> AddIfNotContains = (item, list) =>
                           {
                               if (!string.IsNullOrEmpty(item) && !list.Contains(item))
                               {
                                   list.Add(item);
                               }
                           };

                        foreach (var command in commands)
                        {
                            // Types are compared exactly, so subclasses of these command types do
                            // not match.
                            if (command.GetType() == typeof(QuavoTo.V1.CharacterCommand))
                            {
                                var characterComm = (QuavoTo.V1.CharacterCommand)command;
                                // A character's name is treated as a node id; for speak, the first
                                // argument is also taken as an asset URL.
                                AddIfNotContains(characterComm.Name, includeSceneIDs);

                                if (characterComm.FuncName == "speak" && characterComm.Args.Count > 0)
                                {
                                    AddIfNotContains(characterComm.Args[0], urls);
                                }

                            }
                            else if (command.GetType() == typeof(QuavoTo.V1.CharacterCommand))
                            {
                                AddIfNotContains(((QuavoTo.V1.CharacterCommand)command).Name, includeSceneIDs);
                            }
                            else if (command.GetType() == typeof(QuavoTo.V1.FuncCommand))
                            {
                                var funcComm = (QuavoTo.V1.FuncCommand)command;

                                // Only these function names contribute. background and canvas_add
                                // name nodes (argument 0 and 1 respectively), background_anim
                                // names a URL in argument 1, and the rest name a URL in argument
                                // 0. Calls with too few arguments are ignored.
                                switch (funcComm.Name)
                                {
                                    case "background":
                                        if (funcComm.Args.Count > 0)
                                        {
                                            AddIfNotContains(funcComm.Args[0], includeSceneIDs);
                                        }
                                        break;

                                    case "background_anim":
                                        if (funcComm.Args.Count > 1)
                                        {
                                            AddIfNotContains(funcComm.Args[1], urls);
                                        }
                                        break;

                                    case "canvas_add":
                                        if (funcComm.Args.Count > 1)
                                        {
                                            AddIfNotContains(funcComm.Args[1], includeSceneIDs);
                                        }
                                        break;

                                    case "ambient":
                                        if (funcComm.Args.Count > 0)
                                        {
                                            AddIfNotContains(funcComm.Args[0], urls);
                                        }

                                        break;

                                    case "bgm":
                                        if (funcComm.Args.Count > 0)
                                        {
                                            AddIfNotContains(funcComm.Args[0], urls);
                                        }
                                        break;

                                    case "se":
                                        if (funcComm.Args.Count > 0)
                                        {
                                            AddIfNotContains(funcComm.Args[0], urls);
                                        }
                                        break;
                                    case "voice":
                                        if (funcComm.Args.Count > 0)
                                        {
                                            AddIfNotContains(funcComm.Args[0], urls);
                                        }
                                        break;
                                }
                            }
                        }
                        //ローカルにあるビジュアルノベルの場合はシーンを更にチェック
                        foreach (var id in includeSceneIDs)
                        {
                            // Ids with no matching node in the canvas are skipped; found nodes
                            // contribute their own asset lists.
                            var node = canvas.GetNode(id);
                            if (node != null)
                            {
                                foreach (var assetURL in node.GetAssetsList())
                                {
                                    AddIfNotContains(assetURL, urls);
                                }
                            }
                        }
                        // Every include URL of the canvas is listed as well.
                        foreach (var includeURL in canvas.Includes)
                        {
                            AddIfNotContains(includeURL, urls);
                        }
                        // インクルードするキャンバスの情報を結果に含める
                        AddIfNotContains(canvasURL, urls);
                        // The canvas and script URLs themselves are appended last. Empty ones are
                        // dropped, so a Base64 script or the current canvas adds nothing here.
                        AddIfNotContains(scriptURL, urls);

                        return RequestResult(requestID, result: JsonHelper.ToJson(urls));
                    }

                // Lists canvas nodes, optionally filtered by the type argument, as id/name/type
                // entries. Variables are included unless namesOnly is true.
                case "GetCanvasTypes":
                    {
                        var checkTime = System.Diagnostics.Stopwatch.StartNew();

                        if (m_canvas == null)
                        {
                            return RequestResult(requestID, error: "Canvas not loaded");
                        }

                        checkTime.Stop();
                        var listTime = System.Diagnostics.Stopwatch.StartNew();

                        var namesOnly = msg.GetArg<bool>("namesOnly", false);

                        var results = new List<JSonObjectInfo>();

                        foreach (var n in m_canvas.GetNodes(msg.GetArg<string>("type", null)))
                        {
                            // Entries are deduplicated by id with a linear Find, so the first node
                            // with a given id wins and the cost grows quadratically with node
                            // count.
                            var result = results.Find(i => n.id == i.id);
                            if (result == null)
                            {
                                result = new JSonObjectInfo();
                                result.id = n.id;
                                result.name = n.name;
                                result.type = n.type;

                                if (!namesOnly)
                                {
                                    result.variables = n.GetVars();
                                }

                                results.Add(result);
                            }
                        }

                        var r = JsonHelper.ToJson(results);

                        listTime.Stop();

                        return RequestResult(requestID, result: r);
                    }

                //-----------------------------------------------------------------
                //エディタ操作

                //再生開始
                case "Start":
                    {
                        // Any running game is stopped before a new start, even when the start
                        // later fails.
                        StopAllEditors();

                        var packPath = msg.GetArg<string>("pack", "");
                        // A pack path swaps the global resource provider for a zip-backed one
                        // before the script or manifest is read, so later URLs resolve inside the
                        // pack. The manifest is looked up as manifest.xml, then manifest.gadp,
                        // then manifest with no extension.
                        if (!string.IsNullOrEmpty(packPath))
                        {
                            ZipResProvider provider = new ZipResProvider(packPath);
                            if (provider.IsValid())
                            {
                                ResourcesProvider.provider = provider;
                                m_manifest = ResourcesProvider.LoadText("manifest.xml");
                                if (string.IsNullOrEmpty(m_manifest))
                                {
                                    m_manifest = ResourcesProvider.LoadText("manifest.gadp");
                                }
                                if (string.IsNullOrEmpty(m_manifest))
                                {
                                    m_manifest = ResourcesProvider.LoadText("manifest"); //extensionなし
                                }
                            }
                            else
                            {
                                // An unreadable pack aborts with an error and leaves the provider
                                // unchanged.
                                return RequestResult(requestID, error: "unable to read pack");
                            }
                        }

                        var scriptURL = msg.GetArg<string>("scriptURL", "");
                        // Same source rule as GetAssetsList: scriptURL first, otherwise
                        // scriptBase64.
                        var str = string.IsNullOrEmpty(scriptURL) ? FromBase64(msg.GetArg<string>("scriptBase64", "")) : ResourcesProvider.LoadText(scriptURL);

                        if (!string.IsNullOrEmpty(str))
                        {
                            //台本指定で起動
                            var canvasURL = msg.GetArg<string>("canvasURL", "");
                            // Without a canvasURL, the current canvas is reloaded into
                            // CanvasManager when both exist, and null is passed so the script runs
                            // against it.
                            if (string.IsNullOrEmpty(canvasURL))
                            {
                                if (m_canvas != null && CanvasManager.Instance != null) CanvasManager.Load(m_canvas);
                                canvasURL = null;
                            }
                            // command is the starting command index and defaults to 0.
                            GameManager.Instance.StartWithScript(str, canvasURL, msg.GetArg<int>("command", 0), 1);
                        }
                        else if (!string.IsNullOrEmpty(m_manifest))
                        {
                            //マニフェスト指定で起動
                            GameManager.Instance.StartWithManifest(
                                m_manifest,
                                msg.GetArg<int>("episode", 1),
                                msg.GetArg<int>("chapter", 1),
                                msg.GetArg<int>("command", 0),
                                1
                            );
                        }
                    }
                    // Without a script, the stored manifest is started at episode and chapter 1 by
                    // default. When neither a script nor a manifest is available, nothing starts
                    // but the reply still reports success.
                    break;

                //再生停止
                case "Stop":
                    StopAllEditors();
                    break;

                //ゲームを一時停止
                case "Pause":
                    {
                        var paused = msg.GetArg<bool>("paused", true);
                        // paused defaults to true, so a Pause message without arguments freezes
                        // time; false resumes at normal speed 1.
                        Time.timeScale = paused ? 0 : 1;
                    }
                    break;

                //アカウント認証
                case "Auth":
                    // Starts the OAuth request with empty success and failure callbacks, so the
                    // reply carries no outcome of the authentication.
                    SingletonMonoBehaviour<NetworkManager>.Instance.OauthRequest(() => { }, () => { });
                    break;

                //URL置き換えを指定
                case "SetURLPrefix":
                    // Sets a static prefix shared by every EditorResProvider; a missing argument
                    // resets it to empty.
                    EditorResProvider.m_urlPrefix = msg.GetArg<string>("prefix", "");
                    break;

                //キー入力状態を通知
                case "OnKey":
                    // Each argument sets one flag. Values are cast directly to bool, so a
                    // non-boolean value throws InvalidCastException; unknown keys are only logged.
                    foreach (var kvp in msg.args)
                    {
                        switch (kvp.Key)
                        {
                            case "shift":
                                m_keyShift = (bool)kvp.Value;
                                break;
                            case "ctrl":
                                m_keyCtrl = (bool)kvp.Value;
                                break;

                            default:
                                Debug.Log("unknown key: " + kvp.Key);
                                break;
                        }
                    }
                    break;

                //-----------------------------------------------------------------
                //デバッグ出力

                //ログを出力
                case "Log":
                    {
                        var message = msg.GetArg<string>("message", "");
                        if (string.IsNullOrEmpty(message))
                        {
                            message = msg.GetArg<string>("messageBase64", "");
                            if (string.IsNullOrEmpty(message))
                            {
                                break;
                            }
                        }
                    }
                    break;

                //疎通確認
                case "Ping":
                    // The result is a quoted JSON string, so the reply contains "result" : "Pong".
                    return RequestResult(requestID, result: "\"Pong\"");

                //テスト
                case "Test":
                    break;

                default:
                    return RequestResult(requestID, error: "unknown command: " + msg.cmd);
            }
            // Commands that leave the switch reply with success and no result field.
            return RequestResult(requestID);
        }

        /// <summary>
        /// True when the editor reported Shift through OnKey or either Shift key is held locally.
        /// The editor flag stays set until another OnKey message clears it.
        /// </summary>
        public static bool ShiftButton {
            get {
                return m_keyShift || Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);
            }
        }
        /// <summary>
        /// Same combination for Ctrl: editor-reported flag or either local Control key.
        /// </summary>
        public static bool CtrlButton {
            get {
                return m_keyCtrl || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl);
            }
        }


        /// <summary>
        /// Parses a flat JSON object, takes cmd_ as the command name and turns every other
        /// top-level value into a CLR value keyed by name. Returns the OnMessage reply, or null on
        /// unparsable JSON or a missing cmd_.
        /// </summary>
        public string InstantMessage(string message)
        {
            JsonData json = JsonHelper.FromJson(message);
            if (json == null)
            {
                UnityEngine.Debug.LogError("Error: invalid messaage: " + message);
                return null;
            }

            var msg = new MessageObject();
            msg.args = new Dictionary<string, System.Object>();
            foreach (string k in json.Keys)
            {
                if (k == "cmd_")
                {
                    // cmd_ is kept out of args, so handlers never see it as an argument.
                    msg.cmd = (string)json[k];
                    continue;
                }
                // Strings, ints, booleans and doubles keep their CLR types, so GetArg<T> must ask
                // for exactly that type. Arrays and objects are stored re-serialized as JSON text,
                // e.g. {"a":[1,2]} gives args["a"] = "[1,2]".
                JsonData value = json[k];
                if (value == null)
                {
                    msg.args.Add(k, null);
                }
                else if (value.IsString)
                {
                    msg.args.Add(k, (string)value);
                }
                else if (value.IsInt)
                {
                    msg.args.Add(k, (int)value);
                }
                else if (value.IsBoolean)
                {
                    msg.args.Add(k, (bool)value);
                }
                else if (value.IsDouble)
                {
                    msg.args.Add(k, (double)value);
                }
                else
                {
                    msg.args.Add(k, JsonHelper.ToJson(value));
                }
            }
            // A message without cmd_ is dropped with null rather than an error reply.
            if (string.IsNullOrEmpty(msg.cmd))
            {
                return null;
            }
            return OnMessage(msg);
        }


        /// <summary>
        /// Command name plus named arguments, as built by InstantMessage and consumed by OnMessage.
        /// </summary>
        private class MessageObject
        {
            public string cmd;
            public Dictionary<string, System.Object> args;

            /// <summary>
            /// 必要情報を取得(値が指定の型でない場合はデフォルト値を返す)
            /// </summary>
            public T GetArg<T>(string name, T defaultValue)
            {
                System.Object val;
                // The stored value must already be of type T; nothing is converted. A JSON null or
                // a mismatched type returns the default, e.g. "paused": "false" requested as bool
                // yields defaultValue.
                if (args.TryGetValue(name, out val) && val is T)
                {
                    return (T)val;
                }
                return defaultValue;
            }

            public bool HasArg(string name)
            {
                return args.ContainsKey(name);
            }
        }


        /// <summary>
        /// コマンド実行完了
        /// </summary>
        public static void OnCommandExecute(int cmdIdx)
        {
        }

        /// <summary>
        /// 背景編集開始
        /// </summary>
        bool StartCanvasEditor()
        {
            return true;
        }

        /// <summary>
        /// プレビュー開始
        /// </summary>
        bool StartPreview()
        {
            return true;
        }

        /// <summary>
        /// Playback stop is delegated to GameManager; called before every Start and by the Stop
        /// command.
        /// </summary>
        void StopAllEditors()
        {
            SingletonMonoBehaviour<GameManager>.Instance.Stop();
        }

        /// <summary>
        /// URLの最後の文字が ? かどうか調べる(URL末尾 ? で リネーム、ダウンロードする
        /// </summary>
        /// <param name="url">URLを検査)</param>
        /// <returns>最後の文字が ? なら true</returns>
        public static bool ShouldReload(ref string url)
        {
            // If url ends in '?', strips the trailing marks in place and returns true, e.g.
            // "a.png?" becomes "a.png". TrimEnd removes every trailing '?', so "a.png??" also
            // becomes "a.png". Null or empty returns false.
            if (string.IsNullOrEmpty(url) || url[url.Length - 1] != '?')
            {
                return false;
            }
            url = url.TrimEnd('?');
            return true;
        }

        /// <summary>
        /// シーン情報を修正
        /// </summary>
        void SetStateValue(string path, System.Object value, ref SceneStateManager.State state, bool copy = false)
        {
            // Works on a JSON copy of the current global scene state, not on the passed-in state,
            // and then overwrites state from that copy.
            var parsed = JsonHelper.FromJson(SceneStateManager.GetState().ToJson());
            // Walks a dot-separated path, e.g. "a.b" descends into key a and assigns key b. If any
            // segment is missing, the method returns without touching state.
            var splits = path.Split('.');
            var obj = parsed;
            for (int i = 0; i < splits.Length; i++)
            {
                var s = splits[i];
                if (obj.Keys.Contains(s))
                {
                    if (i < splits.Length - 1)
                    {
                        obj = obj[s];
                    }
                    else
                    {
                        // Only string, int, float and bool values are written; other types leave
                        // the JSON unchanged, yet state is still rebuilt from it. value must be
                        // non-null because GetType is called on it.
                        if (value.GetType() == typeof(string))
                        {
                            obj[s] = (string)value;
                        }
                        else if (value.GetType() == typeof(int))
                        {
                            obj[s] = (int)value;
                        }
                        else if (value.GetType() == typeof(float))
                        {
                            obj[s] = (float)value;
                        }
                        else if (value.GetType() == typeof(bool))
                        {
                            obj[s] = (bool)value;
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            // With copy set, a new State receives the result and the caller's reference is
            // replaced; otherwise the existing instance is updated through FromJson.
            if (copy)
            {
                state = new SceneStateManager.State();
            }
            state.FromJson(parsed.ToJson());
        }

        /// <summary>
        /// 成功時のレスポンスを生成
        /// </summary>
        static string RequestResult(string id, string result = "", string error = null)
        {
            // Without a requestID the caller gets an empty string, so messages sent without one
            // get no reply even on error.
            if (string.IsNullOrEmpty(id))
            {
                return "";
            }
            bool success = string.IsNullOrEmpty(error);
            // success is lower-cased to read as a JSON boolean. result is inserted raw and must
            // already be valid JSON, while error is wrapped in quotes, e.g. id "7" with error "x"
            // gives { "requestID" : "7", "success" : false, "error" : "x" }.
            string response = "{ \"requestID\" : \"" + id + "\", \"success\" : " + success.ToString().ToLower();
            if (success)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    response += ", \"result\" : " + result;
                }
            }
            else
            {
                response += ", \"error\" : \"" + error + "\"";
            }
            response += " }";

            return response;
        }

        /// <summary>
        /// エディタ更新イベント
        /// </summary>
        public static void SendState()
        {
        }

        /// <summary>
        /// BASE64をStringに変換
        /// </summary>
        static string FromBase64(string str)
        {
            // Empty input decodes to an empty string; malformed Base64 throws FormatException,
            // which no caller here catches.
            byte[] bytes = Convert.FromBase64String(str);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// StringをBASE64に変換
        /// </summary>
        static string ToBase64(string str)
        {
            // Inverse of FromBase64, encoding the text as UTF-8 before Base64.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
            return System.Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// マイクロ秒取得
        /// </summary>
        static int GetTicks()
        {
            // int (32 bit)で、Unityタブから見れるように上限制御を行う
            return System.Environment.TickCount & 0x7fffffff;
        }

        /// <summary>
        /// Entry serialized by GetCanvasTypes; variables stays null when namesOnly was requested.
        /// </summary>
        private class JSonObjectInfo
        {
            public string id;
            public string name;
            public string type;
            public List<KeyValuePair<string, List<string>>> variables;
        }
        private class JSonNode2
        {
            public Dictionary<string, System.Object> attributes;
            public string parentId;
            public string before;
            public string after;
        }
        private class JSonNode
        {
            public Dictionary<string, System.Object> attributes;
            public List<JSonNode> children;
        }
    }
}
