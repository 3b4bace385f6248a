using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public static class UIUtil
    {
        public static void DestroyAllChildren(GameObject go)
        {
            go.transform.DestroyChildren();
        }

        /// <summary>Sets the image's alpha, given from 0 to 255.</summary>
        public static void SetAlpha(Image image, int alpha)
        {
            if (image == null)
            {
                return;
            }
            Color c = image.color;
            c.a = Mathf.Clamp(alpha, 0, 255) / 255f;
            image.color = c;
        }
    }

    /// <summary>The size of the screen the game draws on, in pixels.</summary>
    public static class ScreenUtil
    {
        public static int width
        {
            get { return Screen.width; }
        }

        public static int height
        {
            get { return Screen.height; }
        }
    }
}
