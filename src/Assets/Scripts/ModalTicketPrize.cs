/*
 * Shows a ticket prize modal. One frame after it opens, the modal reparents itself onto the
 * UIManager canvas and resets its local scale and position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalTicketPrize : GNUIModal
    {
        public override void Init()
        {
            base.Init();
        }
        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            this.transform.parent = SingletonMonoBehaviour<UIManager>.Instance.m_CanvasObj.transform;
            this.transform.localScale = Vector3.one;
            this.transform.localPosition = Vector3.zero;
        }
    }
}
