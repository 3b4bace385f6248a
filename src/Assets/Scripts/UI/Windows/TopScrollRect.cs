/*
 * Derives from ScrollRect without adding or overriding any members.
 */
using UnityEngine.UI;

namespace QuavoTo
{
    public class TopScrollRect : ScrollRect
    {
    }
}
