using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class UserStoryResetResponse : ApiResponse
    {
        public static void Unpack(MessagePackObject obj)
        {
            foreach (KeyValuePair<MessagePackObject, MessagePackObject> obj2 in obj.AsDictionary())
            {
                obj2.Key.AsString();
                MessagePackObject value = obj2.Value;
            }
        }
    }
    public class UserStorySaveResponse : ApiResponse
    {
        public static void Unpack(MessagePackObject obj)
        {
            foreach (KeyValuePair<MessagePackObject, MessagePackObject> obj2 in obj.AsDictionary())
            {
                obj2.Key.AsString();
                MessagePackObject value = obj2.Value;
            }
        }
    }
}
