/*
 * Each frame, if the web view has a texture that differs from the override sprite's texture, wraps
 * it in a new centered, full-size sprite and sets that as the override.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
public class getWebTexture : MonoBehaviour
{
    public WebViewObject _webView;
    public Image _image;

    // Update is called once per frame
    void Update()
    {
        if (_webView.texture != null && (_image.overrideSprite == null || _image.overrideSprite.texture != _webView.texture))
        {
            _image.overrideSprite = Sprite.Create(_webView.texture, 
                new Rect(0f, 0f, _webView.texture.width, _webView.texture.height), 
                new Vector2(.5f, .5f));
        }
    }
}
}
