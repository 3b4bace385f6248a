/*
 * Unpacks the shop reply into two lists, both kept in reply order. The "060001" list becomes
 * ProductList of ShopProductMasterData, and the "060002" list becomes ExchangeProductList of
 * ExchangeProductMasterData. A list whose key is absent stays null, so callers must expect null as
 * well as empty. The received keys are logged before parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MsgPack;

namespace QuavoTo
{
    public class ShopProductResponse : ApiResponse
    {
        public static ShopProductResponse Unpack(MessagePackObject obj)
        {
            ShopProductResponse ret = new ShopProductResponse();

            MessagePackObjectDictionary data = obj.AsDictionary();

            UnityEngine.Debug.Log("<color=orange>Received shop keys: " + string.Join(",", data.Select(k => k.Key.ToString()).ToArray()) + "</color>");

            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in data)
            {
                string key = pair.Key.AsString();
                MessagePackObject message = pair.Value;

                if (string.Equals("060001", key))
                {
                    // ToList forces every item to be unpacked immediately, so a malformed item
                    // throws here rather than when the list is read later.
                    ret.ProductList = message.AsList().Select(i => ShopProductMasterData.Unpack(i)).ToList();
                }
                else if (string.Equals("060002", key))
                {
                    ret.ExchangeProductList = message.AsList().Select(i => ExchangeProductMasterData.Unpack(i)).ToList();
                }
            }

            return ret;
        }

        public int status
        {
            get;
            set;
        }

        public List<ShopProductMasterData> ProductList
        {
            get;
            set;
        }

        public List<ExchangeProductMasterData> ExchangeProductList
        {
            get;
            set;
        }
    }
}
