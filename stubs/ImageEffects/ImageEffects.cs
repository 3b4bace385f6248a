// Stand-in for Unity Standard Assets' UnityStandardAssets.ImageEffects camera effects: components that are switched
// on and off and hold their settings (nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : MonoBehaviour
    {
    }

    public class Grayscale : ImageEffectBase
    {
    }

    public class SepiaTone : ImageEffectBase
    {
    }

    public class Blur : MonoBehaviour
    {
    }

    public class ScreenOverlay : MonoBehaviour
    {
        public enum OverlayBlendMode
        {
            Additive = 0,
            ScreenBlend = 1,
            Multiply = 2,
            Overlay = 3,
            AlphaBlend = 4
        }

        public OverlayBlendMode blendMode = OverlayBlendMode.Overlay;
    }
}
