/*
 * Drives the in-editor preview of a canvas. Init loads the canvas and game scene, creates or
 * reuses a CommandEngine child named engine under EditorInteractManager, and replays the stored
 * script. SetScript rebuilds a CommandThreadV1 and starts it at the stored command index, while
 * Update turns mouse drags and the wheel into object moves, object scaling, camera pans and zooms.
 * The script, command index and text-box flag are static, so they survive Finish and Init and are
 * reapplied to the next engine. Object and camera changes are reported back through
 * EditorInteractManager's static event methods.
 */
using QuavoTo.V1;
using UnityEngine;

namespace QuavoTo
{
    public class EditorPreview
    {
        /// <summary>
        /// Both switches are checked on each mouse press; with drag-and-drop disabled, a press
        /// starts a camera pan instead.
        /// </summary>
        public static bool DragAndDropEnabled = true;
        public static bool CameraMoveEnabled = true;

        private static string m_script;

        /// <summary>
        /// Id of the object being dragged, or null. m_camDrag marks a camera pan, and the three
        /// fields below hold the object or camera position and scale plus the cursor's canvas
        /// position at press time.
        /// </summary>
        private string m_drag;
        private bool m_camDrag;

        private Vector2 m_dragPos;
        private float m_dragScale;
        private Vector2 m_dragMpos;

        private CommandEngine m_engine;

        /// <summary>現在のコマンドツリー(シーン用)</summary>
        CommandThreadV1 m_previewCommandThread;

        /// <summary>現在のコマンド番号(シーン用)</summary>
        static int m_previewCommandIdx;

        /// <summary>テキストボックスを隠すか</summary>
        private static bool m_hideTextBox;

        /// <summary>部分的更新を行うと、画像が残るのでフラグを立て、Applyステートを最後に行なう</summary>
        private bool m_needReapply = false;

        /// <summary>
        /// キャンバスから複数コマンドを合成し、プレビュースクリプトを生成
        /// </summary>
        public void Init(CanvasData data)
        {
            // Clears any previous preview first; if the canvas fails to load, nothing else is set
            // up.
            Finish();

            if (!CanvasManager.Load(data))
            {
                return;
            }

            // The rest runs as a callback once the game scene is loaded, so until then m_engine
            // keeps its old value and SetScript calls only store the script.
            GlobalSceneManager.LoadGameScene(() =>
            {
                // コンポーネントを取得(なければ作成)
                m_engine = EditorInteractManager.Instance.transform.Find<CommandEngine>("engine");
                if (m_engine == null)
                {
                    m_engine = EditorInteractManager.Instance.transform.AddChildGameObjectComponent<CommandEngine>("engine");
                }
                // 取得済みなら子オブジェクトを破棄
                else
                {
                    // A reused engine has its children, including the old preview thread,
                    // destroyed.
                    m_engine.transform.DestroyChildren();
                }

                SingletonMonoBehaviour<GameUIManager>.Instance.Clear();
                SingletonMonoBehaviour<GameUIManager>.Instance.Activate(true);
                SingletonMonoBehaviour<GameUIManager>.Instance.LoadComponentsEditor();
                // Reapplies the static text-box flag to the freshly loaded UI.
                SingletonMonoBehaviour<GameUIManager>.Instance.Paused = m_hideTextBox;

                // Replays the last script given, even one set while no engine existed.
                SetScript(m_script);

                //一時変数を開放
                SharedResources<Texture2D>.ClearAll();
                SharedResources<AudioClip>.ClearAll();
                Resources.UnloadUnusedAssets();
            });
        }

        /// <summary>
        /// プレビュー開始
        /// </summary>
        public void SetScript(string script)
        {
            // The script is stored before the early return, so Init can replay it later.
            m_script = script;

            if (m_engine == null || string.IsNullOrEmpty(script))
            {
                return;
            }

            if (SingletonMonoBehaviour<GameUIManager>.IsInstantiated())
            {
                GameUIManager.CloseAllModals();
            }

            // 再生中のプレビューを終了して破棄
            if (m_previewCommandThread != null)
            {
                // The previous thread is terminated and its GameObject destroyed before a new
                // thread is created under the engine.
                m_previewCommandThread.Terminate();
                Object.Destroy(m_previewCommandThread.gameObject);
            }

            m_previewCommandThread = m_engine.transform.AddChildGameObjectComponent<CommandThreadV1>("preview");
            m_previewCommandThread.Init(m_engine, script, m_previewCommandIdx);


            // 再生位置が新しいスクリプトの範囲を超えていたら修正
            if (m_previewCommandThread.Commands.Count == 0)
            {
                // An empty script leaves the new thread idle, without resetting scene state or
                // notifying the editor.
                return;
            }

            // 最大値を超えないよう制限
            if (m_previewCommandIdx > m_previewCommandThread.Commands.Count)
            {
                // The index may equal Count, e.g. 5 commands and index 9 give 5, so a jump past
                // the end stops at the end.
                m_previewCommandIdx = m_previewCommandThread.Commands.Count;
            }

            // Applying an empty State resets the scene so images left by partial updates
            // disappear, which is why the reapply flag is cleared here.
            SceneStateManager.ApplyState(m_engine, new SceneStateManager.State()); //強制リセット
            m_needReapply = false;

            // コマンドエンジンが場面を再生する前にジャンプ位置を調整する必要がある
            m_previewCommandThread.LoadAndStop(m_previewCommandIdx);

            while (!m_previewCommandThread.IsReadyToPlay);

            // コマンド再生を開始(キャンバスを再度読み直すためExecuteは次のフレームになることに注意)
            m_previewCommandThread.Run();

            // The editor is notified only after playback has started.
            EditorInteractManager.SendState();
        }

        /// <summary>
        /// テキスト変更：スクリプト実行とは非同期で動くので、ジャンプ後の新テキストが入るなど余計な覆いがあるかも
        /// </summary>
        public void SetText(string speaker, string text)
        {
            if (!SingletonMonoBehaviour<GameUIManager>.IsInstantiated())
            {
                return;
            }
            // A null text result becomes an empty string; the speaker is passed on as returned.
            string t = GameManager.ReplacePlayerName(text);
            SingletonMonoBehaviour<GameUIManager>.Instance.ChangeText(t == null ? "" : t, false);

            string s = GameManager.ReplacePlayerName(speaker);
            SingletonMonoBehaviour<GameUIManager>.Instance.ChangeSpeakerText(s);
        }

        /// <summary>
        /// テキストボックス隠し
        /// </summary>
        public void HideTextBox(bool hidden)
        {
            // Stored statically so Init applies it to the UI it creates; the live UI is updated
            // only if it already exists.
            m_hideTextBox = hidden;
            if (SingletonMonoBehaviour<GameUIManager>.IsInstantiated())
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.Paused = hidden;
            }
        }

        /// <summary>
        /// ジャンプ
        /// </summary>
        public void Jump(int idx)
        {
            // The index is kept even without a running preview, so the next SetScript starts
            // there; with a preview, the whole script is rebuilt at the new index.
            m_previewCommandIdx = idx;
            if (m_previewCommandThread == null)
            {
                return;
            }
            //コマンド番号をジャンプさせてプレビューを再度生成
            SetScript(m_script);
        }

        /// <summary>
        /// プレビュー停止
        /// </summary>
        public void Finish()
        {
            // Scene state is reset and engine children destroyed only when an engine exists; audio
            // and UI are stopped regardless.
            if (m_engine != null)
            {
                SceneStateManager.ResetState();
                SceneStateManager.ApplyState(m_engine);
                SceneStateManager.Init();
                m_engine.transform.DestroyChildren();
            }
            AudioManager.StopAll(0);

            if (SingletonMonoBehaviour<GameUIManager>.IsInstantiated())
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.Paused = false;
                SingletonMonoBehaviour<GameUIManager>.Instance.Activate(false);
            }

            if (m_previewCommandThread != null)
            {
                // The thread reference is kept after Terminate; SetScript destroys its GameObject
                // when it creates the next thread.
                m_previewCommandThread.Terminate();
            }
        }

        /// <summary>
        /// フレーム更新
        /// </summary>
        public void Update()
        {
            //-----------------------------------------------------------------
            //オブジェクトのドラッグ操作

            if (Input.GetMouseButtonDown(0))
            {
                m_camDrag = false;
                m_drag = null;

                if (DragAndDropEnabled)
                {
                    // HitTest returns the id of the object under the cursor; background is
                    // excluded so pressing on it falls through to a camera pan.
                    m_drag = CanvasManager.HitTest();

                    //背景を移動しないように調整
                    if (m_drag == "background")
                    {
                        m_drag = null;
                    }

                    if (m_drag != null)
                    {
                        // Start values are captured once at press time, and later frames offset
                        // from them rather than accumulating.
                        var node = CanvasManager.GetObjectPosScale(m_drag);
                        m_dragPos = node.Pos;
                        m_dragScale = node.Scale;
                        m_dragMpos = CanvasManager.ScreenToCanvas(Input.mousePosition);
                    }
                }

                // A camera pan starts only when no object was grabbed.
                if (m_drag == null && CameraMoveEnabled)
                {
                    m_dragMpos = CanvasManager.ScreenToCanvas(Input.mousePosition);
                    m_camDrag = true;
                    m_dragPos = CanvasManager.CameraPos;
                    m_dragScale = CanvasManager.CameraScale;
                }
            }

            if (m_drag != null)
            {
                // The cursor delta is divided by the camera scale so the object follows the cursor
                // at any zoom, e.g. a delta of 100 at scale 2 moves it 50.
                var diff = (CanvasManager.ScreenToCanvas(Input.mousePosition) - m_dragMpos) / CanvasManager.CameraScale;

                var pos = m_dragPos;
                var scale = m_dragScale;

                if (EditorInteractManager.ShiftButton)
                {
                    // With Shift held, the drag changes scale instead of position, e.g. diff (30,
                    // 20) adds 0.5.
                    scale += (diff.x + diff.y) * 0.01f;
                }
                else
                {
                    pos += diff;
                }
                //ローカルで描画調整
                CanvasManager.SetPos(m_drag, pos, scale);

                if (Input.GetMouseButtonUp(0))
                {
                    // Only the release is reported to the editor; intermediate frames update
                    // locally through SetPos.
                    EditorInteractManager.OnPreviewUpdatePosScale(m_drag, pos, scale);

                    // 部分的描画を行うと、再度大きくなったときに描画が残るので最後にApplyStateが必要
                    m_needReapply = true;

                    m_drag = null;
                }
            }

            //-----------------------------------------------------------------
            //カメラのドラッグ操作

            if (CameraMoveEnabled)
            {
                bool posScaleModified = false;

                if (m_camDrag)
                {
                    // The camera moves opposite to the cursor's canvas delta from the press
                    // position, so the view follows the hand.
                    var pos = CanvasManager.ScreenToCanvas(Input.mousePosition) - m_dragMpos;
                    CanvasManager.CameraPos = m_dragPos - pos;

                    if (Input.GetMouseButtonUp(0))
                    {
                        m_camDrag = false;
                        posScaleModified = true;
                    }
                }

                //ホイールズーム
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                if (scroll != 0)
                {
                    float origin = CanvasManager.CameraScale;
                    // The scale changes by a quarter of scroll times the current scale, e.g. scale
                    // 2 with scroll 0.1 gives 2.05, then is clamped to 0.1 to 10.
                    float scale = origin + scroll * CanvasManager.CameraScale / 4;
                    if (scale < 0.1f)
                    {
                        scale = 0.1f;
                    }
                    if (scale > 10)
                    {
                        scale = 10;
                    }

                    // The position shift is proportional to the scale change and uses the old
                    // scale, since CameraScale is assigned only afterwards.
                    CanvasManager.CameraPos += (CanvasManager.ScreenToCanvas(Input.mousePosition) + CanvasManager.CameraPos) / CanvasManager.CameraScale * (scale - origin);
                    CanvasManager.CameraScale = scale;

                    posScaleModified = true;
                }

                if (posScaleModified)
                {
                    // The editor receives the camera position divided by the scale, once per pan
                    // release or wheel frame.
                    EditorInteractManager.OnPreviewUpdateCamPosScale(CanvasManager.CameraPos / CanvasManager.CameraScale, CanvasManager.CameraScale);
                }
            }
        }
    }
}
