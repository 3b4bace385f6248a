// Stand-in for the unity-webview plug-in's WebViewObject: no browser here; a page "loads" showing nothing and the
// load callback is called on the next frame, so callers waiting for it go on.
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string msg);

    private Callback m_onLoad;

    public Texture2D texture { get { return null; } }

    public void Init(Callback cb = null, bool transparent = false, string ua = "", Callback err = null, Callback ld = null)
    {
        m_onLoad = ld;
    }

    public void LoadURL(string url)
    {
        Debug.Log("WebViewObject: load " + url + " (nothing shown)");
        if (m_onLoad != null)
        {
            StandIn.Later(() => { if (this && m_onLoad != null) m_onLoad(url); });
        }
    }

    public void EvaluateJS(string js)
    {
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
    }

    public void SetVisibility(bool visible)
    {
    }
}
