/*
 * Shows the player's point, ticket and ruby balances as three labels. Update polls UserDataManager
 * each frame and rewrites a label only when its value differs from the cached copy. Start blanks
 * the labels and sets each cache to -1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class UserAssetStatusItem : GNUIComponent
    {
        [SerializeField]
        private Text m_Point;
        [SerializeField]
        private Text m_Ticket;
        [SerializeField]
        private Text m_Ruby;

        private int m_pointNum;
        private int m_ticketNum;
        private int m_rubyNum;

        public void OnClick()
        {
        }
        void Update()
        {
            // Until a UserStatus exists, the labels stay blank and the caches stay at -1.
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus == null)
            {
                return;
            }

            if (m_pointNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point)
            {
                this.m_pointNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point;
                SetPoint(this.m_pointNum);
            }
            if (m_ticketNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum)
            {
                this.m_ticketNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum;
                SetTicket(this.m_ticketNum);
            }
            if (m_rubyNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby)
            {
                this.m_rubyNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby;
                SetRuby(this.m_rubyNum);
            }
        }
        void Start()
        {
            // -1 differs from any balance of 0 or more, so the first Update with a UserStatus
            // writes all three labels, including zero balances.
            this.m_pointNum = -1;
            this.m_ticketNum = -1;
            this.m_rubyNum = -1;
            m_Point.text = "";
            m_Ticket.text = "";
            m_Ruby.text = "";
        }
        public override void Init()
        {
            base.Init();
        }

        void SetPoint(int point)
        {
            // Formats: point 1200 shows "1200pt", and a ticket or ruby count of 3 shows "x 3".
            m_Point.text = point + "pt";
        }
        void SetTicket(int ticket)
        {
            m_Ticket.text = "x " + ticket;
        }
        void SetRuby(int ruby)
        {
            m_Ruby.text = "x " + ruby;
        }
    }
}
