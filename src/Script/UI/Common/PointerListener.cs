/*
 * Records pointer state from Unity EventSystem callbacks on the same object: Pressed is true
 * between down and up, and Hover is true between enter and exit. Other code polls the two public
 * flags, and only the matching callbacks reset them.
 */
namespace QuavoTo.UI.Common
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class PointerListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool Pressed;
        public bool Hover;

        public void OnPointerDown(PointerEventData eventData)
        {
            Pressed = true;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Hover = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Hover = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Pressed = false;
        }
    }
}
