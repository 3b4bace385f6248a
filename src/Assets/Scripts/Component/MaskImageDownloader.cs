/*
 * Shows an Image mask only after a RawImageDownloader finishes loading. Awake sets the mask alpha
 * to 0. If a LoadImage overload gets the same URL as the last completed load, it sets the alpha to
 * 255 and calls back at once. Otherwise it starts a download whose completion records the URL,
 * sets the alpha to 255 and calls back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
public class MaskImageDownloader : MonoBehaviour
{
    [SerializeField]
    private RawImageDownloader Image;
    private string m_Url;
    private Image Mask;

    private void Awake()
    {
        Mask = GetComponent<Image>();
        UIUtil.SetAlpha(Mask, 0);
    }

    public void LoadImage(string url, System.Action cb = null)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        // m_Url is set only in the completion callback, so a repeat request while a download is
        // pending starts another download.
        if (string.Equals(url, m_Url))
        {
            UIUtil.SetAlpha(Mask, 255);
            if(cb != null)
            {
                cb();
            }
            return;
        }
        Image.LoadImage(url, () =>
        {
            m_Url = url;
            if (Mask != null)
            {
                UIUtil.SetAlpha(Mask, 255);
            }
            if (cb != null)
            {
                cb();
            }
        });
    }

    public void LoadImage(DramaResourceMasterData resource, System.Action cb = null)
    {
        if (resource == null)
        {
            return;
        }
        if (string.Equals(resource.Url, m_Url))
        {
            UIUtil.SetAlpha(Mask, 255);
            if (cb != null)
            {
                cb();
            }
            return;
        }
        Image.LoadImage(resource, () =>
        {
            m_Url = resource.Url;
            if (Mask != null)
            {
                UIUtil.SetAlpha(Mask, 255);
            }
            if (cb != null)
            {
                cb();
            }
        });
    }
}
}
