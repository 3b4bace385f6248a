/*
 * Unpacks a product page reply by reading its "020001" entry as DramaMasterData into drama; other
 * keys are ignored. When the key is absent, drama stays null. Unlike LoginResponse, the result is
 * not stored in MasterDataManager.
 */
using System;
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
    public class ProductPageResponse : ApiResponse
    {
        public static ProductPageResponse Unpack(MessagePackObject obj)
        {
            ProductPageResponse ret = new ProductPageResponse();

            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
            {
                string key = pair.Key.AsString();
                MessagePackObject message = pair.Value;

                if (string.Equals("020001", key))
                {
                    ret.drama = DramaMasterData.Unpack(message);
                }
            }

            return ret;
        }

        public DramaMasterData drama
        {
            get;
            set;
        }

    }

}
