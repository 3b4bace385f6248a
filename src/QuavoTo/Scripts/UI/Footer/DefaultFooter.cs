/*
 * Footer with tab buttons. The Top, MyPage and Shop handlers pass a state to SwitchContent, which
 * changes to the matching screen prefab. The Setting handler opens the settings modal instead of
 * changing screens. FooterAnim sets the animator's "footer_full" flag, which should be true while
 * an episode is showing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class DefaultFooter : GNUIFooter
    {
        /// <summary>
        /// フッター状態.
        /// </summary>
        private enum FOOTER_STATE
        {
            /// <summary>
            /// トップページ.
            /// </summary>
            TOP = 1,

            /// <summary>
            /// マイページ.
            /// </summary>
            MYPAGE,

            /// <summary>
            /// ショップページ.
            /// </summary>
            SHOP,

            /// <summary>
            /// 設定ページ.
            /// </summary>
            SETTING,
        }

        /// <summary>
        /// Backing field for the cached Animator, filled lazily by GetComponentCache.
        /// </summary>
        private Animator animator;

        /// <summary>
        /// Looks up the Animator on this GameObject once and keeps it in the animator field for
        /// later calls.
        /// </summary>
        private Animator Animator
        {
            get { return this.gameObject.GetComponentCache(ref this.animator); }
        }

        /// <summary>
        /// エピソードにいるときはfooter_fullでtrueにする
        /// </summary>
        public void FooterAnim(bool isFull)
        {
            // If there is no Animator, the flag is not set.
            if (Animator)
            {
                Animator.SetBool("footer_full", isFull);
            }
        }

        public void OnSwitchTop()
        {
            SwitchContent(FOOTER_STATE.TOP);
        }

        public void OnSwitchMypage()
        {
            SwitchContent(FOOTER_STATE.MYPAGE);
        }

        public void OnSwitchShop()
        {
            SwitchContent(FOOTER_STATE.SHOP);
        }

        public void OnSwitchSetting()
        {
            // Shows a modal instead of changing screens.
            UIManager.ShowModal(ModalName.MODAL_SETTING);
        }

        /// <summary>
        /// Maps each footer state to a screen prefab path; a value outside the listed cases does
        /// nothing.
        /// </summary>
        private void SwitchContent(FOOTER_STATE state)
        {
            switch (state)
            {
                case FOOTER_STATE.TOP:
                    UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
                    break;
                case FOOTER_STATE.MYPAGE:
                    UIManager.ChangeScreen("Prefabs/Screens/MyPageScreen");
                    break;
                case FOOTER_STATE.SHOP:
                    UIManager.ChangeScreen("Prefabs/Screens/ShopScreen");
                    break;
                case FOOTER_STATE.SETTING:
                    UIManager.ChangeScreen("Prefabs/Screens/SettingScreen");
                    break;
            }
        }
    }
}
