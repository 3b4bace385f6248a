/*
 * Shows a web page inside the modal through WebViewObject, inset by one eighth of the screen width
 * and one sixth of its height. Init sets the view up once, registers OnCall as its message
 * callback, loads the start page and injects a Unity.call helper that navigates to a 'unity:' URL.
 * An "openNotice" message hides the view, shrinks Mirror and loads a content page named by the
 * message. It also queues a one-shot action in OnLoadEvents that grows Mirror back and reshows the
 * view when that page loads. Update re-applies the margins whenever the screen width changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Ionic.Zip;

namespace QuavoTo{
  [ExecuteInEditMode]
  public class ModalNews : GNUIModal {
    string Url = "http://google.co.jp/";

    [SerializeField]
    WebViewObject WebView;
    [SerializeField]
    GameObject Mirror;
    /// <summary>
    /// Holds the screen width seen last; it is first set one frame after showing, and Update
    /// compares against it to detect a resize.
    /// </summary>
    int lastWidth;

    /// <summary>
    /// Maps a URL to a one-shot action that runs when that URL finishes loading, or on any load
    /// error, and is then removed.
    /// </summary>
    Dictionary<string, Action> OnLoadEvents = new Dictionary<string, Action>();

    void OnEnable() {}

    void OnValidate() {}

    void Start() {
      Init();
    }

    /// <summary>
    /// Start also calls Init, so this flag keeps the view from being set up twice.
    /// </summary>
    bool initiated;
    public override void Init(){
      if (initiated) {
        return;
      }
      initiated = true;
      base.Init();
      // On an error every pending action runs, so a failed content load still restores Mirror and
      // the view. The key list is copied first because OnLoad removes entries during the loop.
      WebView.Init(OnCall, true, "", (string err)=>{
        foreach (var url in new List<string>(OnLoadEvents.Keys)) {
          OnLoad(url);
        }
      }, OnLoad);
      WebView.LoadURL(Url);
      var width = Screen.width;
      var height = Screen.height;
      // Integer division: on a 1920x1080 screen this gives margins of 240 left and right and 180
      // top and bottom.
      WebView.SetMargins(width / 8, height / 6, width / 8, height / 6);
      WebView.SetVisibility(true);

      WebView.EvaluateJS(@"
                  window.Unity = {
                    call: function(msg) {
                      window.location = 'unity:' + msg;
                    }
                  }
                ");
    }

    /// <summary>
    /// Sets a stretched RectTransform by its distance from each parent edge; offsetMax is negated
    /// because it is measured from the top-right corner.
    /// </summary>
    public static void SetRect(RectTransform trs, float left, float top, float right, float bottom) {
      trs.offsetMin = new Vector2(left, bottom);
      trs.offsetMax = new Vector2(-right, -top);
    }

    public void RefreshSize(){
      var width = Screen.width;
      var height = Screen.height;
      WebView.SetMargins(width / 8, height / 6, width / 8, height / 6);
      SetRect(Mirror.GetComponent<RectTransform>(), width / 8, height / 6, width / 8, height / 6);
    }

    public override void ExecuteAfterOneFrame()
    {
      base.ExecuteAfterOneFrame();
      lastWidth = Screen.width;
    }

    public void OnOk() {
      Hide();
    }

    void Update(){
      if (lastWidth != Screen.width) {
        lastWidth = Screen.width;
        RefreshSize();
      }
    }

    void OnLoad(string url){
      if (OnLoadEvents.ContainsKey(url)) {
        OnLoadEvents[url]();
        OnLoadEvents.Remove(url);
      }
    }

    void OnCall(string message) {
      // Messages take the form 'command:argument', and for openNotice the part after the first
      // colon names the content folder to load.
      var mess = message.Split(':');
      if (mess[0] == "openNotice") {
        WebView.SetVisibility(false);

        iTween.ScaleTo(Mirror.gameObject, iTween.Hash(
                    "scale", Vector3.zero,
                    "time", 0.5f,
                    "oncomplete", new Action(() => {
                        string loadUrl = "http://localhost:" + 8000 + "/newscont" + "/" + mess[1] + "/content.html";
                        // Dictionary.Add throws if the same URL is still pending, for example when
                        // the same item is opened twice before its page loads.
                        OnLoadEvents.Add(loadUrl, ()=>{
                                iTween.ScaleTo(Mirror.gameObject, iTween.Hash(
                                          "scale", Vector3.one,
                                          "time", 0.5f,
                                          "oncomplete", new Action(() => {
                                              WebView.SetVisibility(true);
                                          })
                                      ));
                            });
                        WebView.LoadURL(loadUrl);
                         })
                ));
      }
    }

    public static void Show()
    {
      if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
      {
        GameUIManager.ShowModal<ModalNews>(ModalName.MODAL_NEWS);
        return;
      }
      UIManager.ShowModal<ModalNews>(ModalName.MODAL_NEWS);
    }

  }
}
