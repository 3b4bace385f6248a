/*
 * Extracts a store URL from the "url" field of the "010003" dictionary in a reply. Because url
 * starts as an empty string, it is never null even when the key or the field is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MsgPack;

namespace QuavoTo
{
    public class StoreUrlResponse : ApiResponse
    {

        public static StoreUrlResponse Unpack(MessagePackObject obj)
        {
            StoreUrlResponse ret = new StoreUrlResponse();

            MessagePackObjectDictionary data = obj.AsDictionary();

            ret.url = "";

            UnityEngine.Debug.Log("<color=orange>Received shop keys: " + string.Join(",", data.Select(k => k.Key.ToString()).ToArray()) + "</color>");

            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in data)
            {
                string key = pair.Key.AsString();

                if (string.Equals("010003", key))
                {
                    MessagePackObject value = pair.Value;

                    foreach (KeyValuePair<MessagePackObject, MessagePackObject> message in value.AsDictionary())
                    {
                        // Other fields inside the "010003" dictionary are ignored; only "url" is
                        // read.
                        if (message.Key == "url")
                        {
                            ret.url = message.Value.AsString();
                        }
                    }
                }
            }

            return ret;
        }

        public string url;
    }
}
