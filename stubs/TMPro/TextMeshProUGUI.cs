// Stand-in for TextMeshPro's TMPro.TextMeshProUGUI: a UI text holding its text (nothing is drawn). It is built on the
// stand-in's Text (in Unity both are MaskableGraphics) so that the text console shows it like any label.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Text
    {
    }
}
