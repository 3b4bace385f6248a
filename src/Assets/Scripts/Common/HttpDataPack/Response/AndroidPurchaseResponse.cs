/*
 * Reads a server reply dictionary and collects the product numbers listed under "060006" as
 * strings. When that key is absent the result is an empty list, not null. All other keys are
 * ignored.
 */
using System;
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{

    public class AndroidPurchaseResponse : ApiResponse
    {

        public static List<string> Unpack(MessagePackObject obj)
        {
            List<string> productNoList = new List<string>();

            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
            {
                string key = pair.Key.AsString();
                MessagePackObject message = pair.Value;

                if (string.Equals("060006", key))
                {
                    // result of validation android products.

                    foreach (MessagePackObject item in message.AsList())
                    {
                        // Product numbers keep the order in which they appear in the reply list.
                        string productNo = item.AsString();
                        productNoList.Add(productNo);
                    }

                }

            }

            return productNoList;
        }

    }

}
