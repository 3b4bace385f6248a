/*
 * Packs one "050010" entry whose four flags are sent as MessagePack booleans rather than strings;
 * for example, LastLogin true packs as true, not "true". Flags left unset are sent as false.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// タイムスタンプAPIリクエスト
    /// </summary>
    public class TimeStampRequest : ApiRequest
    {
        public bool LastLogin { get; set; }
        public bool LastTicketConsumed { get; set; }
        public bool LastLocalPurchase { get; set; }
        public bool LastRemotePurchase { get; set; }

        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050010"));
                // Each flag property maps to the snake_case key of the same name. All four keys
                // are present whatever their values.
                dic.Add(new MessagePackObject("last_login"), new MessagePackObject(LastLogin));
                dic.Add(new MessagePackObject("last_ticket_consumed"), new MessagePackObject(LastTicketConsumed));
                dic.Add(new MessagePackObject("last_local_purchase"), new MessagePackObject(LastLocalPurchase));
                dic.Add(new MessagePackObject("last_remote_purchase"), new MessagePackObject(LastRemotePurchase));
                requestList.Add(new MessagePackObject(dic));
                return requestList;
            }
        }
    }
}
