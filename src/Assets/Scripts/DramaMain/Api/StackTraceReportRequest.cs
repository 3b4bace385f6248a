/*
 * Packs one "011005" entry from Condition, Type and StackTrace, in that key order, with no further
 * entry appended. The strings are passed as given, with no truncation or formatting.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class StackTraceReportRequest : ApiRequest
    {
        public string Condition { get; set; }
        public string StackTrace { get; set; }
        public string Type { get; set; }
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("011005"));
                dic.Add(new MessagePackObject("condition"), new MessagePackObject(Condition));
                dic.Add(new MessagePackObject("type"), new MessagePackObject(Type));
                // The StackTrace property is sent under the key "trace", so the property name and
                // the wire key differ.
                dic.Add(new MessagePackObject("trace"), new MessagePackObject(StackTrace));
                requestList.Add(new MessagePackObject(dic));

                return requestList;
            }
        }
    }
}
