/*
 * MessagePack unpack hooks for the story reset and save API responses. Each walks the response
 * map, reading every key as a string and taking each value, but keeps nothing.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class UserStoryResetResponse : ApiResponse
    {
        public static void Unpack(MessagePackObject obj)
        {
            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
            {
                pair.Key.AsString();
                MessagePackObject value = pair.Value;
            }
        }
    }
    public class UserStorySaveResponse : ApiResponse
    {
        public static void Unpack(MessagePackObject obj)
        {
            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
            {
                pair.Key.AsString();
                MessagePackObject value = pair.Value;
            }
        }
    }
}
