/*
 * Loading modal that adds nothing to the base initialization.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// ローディングモーダル
    /// </summary>
    public class ModalLoading: GNUIModal
    {
        public override void Init()
        {
            base.Init();
        }
    }
}
