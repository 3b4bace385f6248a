/*
 * Header widget that shows the ticket count and, while tickets refill, a countdown badge. Update
 * polls UserDataManager each frame: it rewrites the count when TicketNum changes and calls
 * Refresh, which either opens and updates the countdown or closes it. The isOpen flag, shared by
 * OpenOrSetCounter and CloseCounter, decides whether the badge animates in or out or is just
 * toggled. The shop button opens the shop on its ticket tab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class HeaderTicketItem : GNUIComponent
    {
        private const string NUM_TEXT = "NumText";
        private const string BTN_OPEN_SHOP = "BtnOpenShop";
        private const string COUNT_DOWN = "CountDown";
        private const string COUNT_DOWN_TEXT = "CountDownText";
        
        [SerializeField]
        private Text m_TicketNumText;
        [SerializeField]
        private Button btnOpenShop;
        [SerializeField]
        private Text m_CoolDownTime;
        [SerializeField]
        private GameObject m_CoolDownObj;
        private int m_ticketNum;
        /// <summary>
        /// Countdown value at which the last punch animation ran. A value of -1 can never equal a
        /// non-negative refillTime, so the first eligible second always punches.
        /// </summary>
        private int m_punchedTime = -1;

        public override void Init()
        {
            base.Init();
            this.m_TicketNumText = this.m_TicketNumText ?? this.transform.Child<Text>(NUM_TEXT);
            this.m_CoolDownObj = this.m_CoolDownObj ?? this.transform.Child(COUNT_DOWN).gameObject;
            this.m_CoolDownTime = this.m_CoolDownTime ?? this.transform.Child<Text>(COUNT_DOWN_TEXT);
            this.btnOpenShop = this.btnOpenShop ?? this.transform.Child<Button>(BTN_OPEN_SHOP);

            this.btnOpenShop.onClick.RemoveAllListeners();
            this.btnOpenShop.onClick.AddListener(OnOpenShop);

            SetTicketNum(0);
            // The countdown badge starts hidden, which matches isOpen starting as false.
            this.m_CoolDownObj.SetActive(false);
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus != null)
            {
                SetTicketNum(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum);
            }
        }

        public void SetTicketNum(int ticketNum)
        {
            if (this.m_TicketNumText)
            {
                m_TicketNumText.text = ticketNum.NumFormat();
            }
        }
        
        public void Refresh()
        {
            if(SingletonMonoBehaviour<UserDataManager>.Instance.IsRefillingTicket())
            {
                // The time until refill is cast to whole seconds before it is shown.
                OpenOrSetCounter((int)SingletonMonoBehaviour<UserDataManager>.Instance.GetTimeTillRefillTicket());
            }
            else
            {
                CloseCounter();
            }
        }

        public void OpenOrSetCounter(int refillTime)
        {
            this.m_CoolDownObj.SetActive(true);
            // A negative time shows 00:00:00 with the badge active, but without the scale-in
            // animation and without setting isOpen.
            if(refillTime >= 0)
            {
                // The scale-in from zero plays only on the first open after a close, not on every
                // per-frame update.
                if (!isOpen)
                {
                    isOpen = true;
                    System.Action onCompleteFunction = () =>
                    {
                    };
                    this.m_CoolDownObj.transform.localScale = Vector3.one;
                    iTween.ScaleFrom(this.m_CoolDownObj, iTween.Hash("scale", Vector3.zero, "oncomplete", onCompleteFunction));
                }

                System.TimeSpan t = System.TimeSpan.FromSeconds(refillTime);
                this.m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
                // Refresh runs every frame, so the same refillTime can repeat; storing it in
                // m_punchedTime limits the punch to once per value. Example: refillTime 3725 shows
                // 01:02:05, and since 5 % 5 is 0 the badge punches once.
                if (t.Seconds % 5 == 0 && refillTime != m_punchedTime)
                {
                    m_punchedTime = refillTime;
                    this.m_CoolDownObj.transform.localScale = Vector3.one;
                    iTween.PunchScale(this.m_CoolDownObj, new Vector3(0.2f, 0.3f), 1f);
                }

            }
            else
            {
                    this.m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", 0, 0,0);
            }
        }

        public void CloseCounter()
        {
            // When the badge is open, it scales to zero, and the completion callback deactivates
            // it and resets its scale. Otherwise it is deactivated at once.
            if (isOpen) {
                isOpen = false;
                System.Action onCompleteFunction = () =>
                {
                    this.m_CoolDownObj.SetActive(false);
                    this.m_CoolDownObj.transform.localScale = Vector3.one;
                };
                iTween.ScaleTo(this.m_CoolDownObj, iTween.Hash("scale", Vector3.zero, "oncomplete", onCompleteFunction));
            }
            else
            {
                this.m_CoolDownObj.SetActive(false);
            }
        }

        bool isOpen = false;
        

        void Update()
        {
            if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus == null)
            {
                return;
            }

            if (m_ticketNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum)
            {
                this.m_ticketNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum;
                SetTicketNum(this.m_ticketNum);
            }

            this.Refresh();
        }

        public void OnOpenShop()
        {
            var param = new Dictionary<string, object>();
            param.Add("tab", "ticket");
            GlobalSceneManager.ShowShop(param);
        }
    }
}
