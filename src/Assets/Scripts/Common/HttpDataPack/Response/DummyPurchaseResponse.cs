/*
 * Returns a fresh DummyPurchaseResponse that carries no data; none of the reply's values are
 * copied into it. The reply must still be a dictionary, since it is enumerated with AsDictionary.
 */
using System;
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
    public class DummyPurchaseResponse : ApiResponse
    {
        public static DummyPurchaseResponse Unpack(MessagePackObject obj)
        {
            DummyPurchaseResponse ret = new DummyPurchaseResponse();

            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
            {
                string key = pair.Key.AsString();
                MessagePackObject value = pair.Value;

                if (string.Equals("060003", key))
                {
                }
            }

            return ret;
        }
    }
}
