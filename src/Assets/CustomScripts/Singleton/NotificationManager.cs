/*
 * A singleton component that forwards local notification, toast and cancel requests directly to
 * AndroidLocalNotification, multiplying delays by 1000 before passing them on.
 */
using UnityEngine;

namespace QuavoTo
{
    public class NotificationManager : SingletonMonoBehaviour<NotificationManager>
    {
        public void Awake()
        {
            if (this != SingletonMonoBehaviour<NotificationManager>.Instance)
            {
                Destroy(this);
                return;
            }
            Init();
        }

        public void Init()
        {
        }

        public void Notify(string _title, string _body, long delay, int notificationID)
        {
            // The caller-chosen id lets ClearNotification cancel this notification later; a delay
            // of 5 is passed on as 5000.
            AndroidLocalNotification.SendNotification(notificationID, delay * 1000, _title, _body);
        }

        public void Notify(string _body, string _title, long delay, System.Collections.Generic.Dictionary<string, string> _userInfo = default(System.Collections.Generic.Dictionary<string, string>))
        {
            // This overload takes the body before the title and schedules without an id.
            AndroidLocalNotification.SendNotification(delay * 1000, _title, _body);
        }

        public void ToastNotify(string _body, int milliseconds = 1500)
        {
            AndroidLocalNotification.ToastNotification(_body, milliseconds);
        }

        public void ClearNotification(int notificationID)
        {
            AndroidLocalNotification.CancelNotification(notificationID);
        }

        void Start()
        {

        }

        void Update()
        {

        }
    }
}
