/*
 * Packs the two parameterless entries "060001" and "060002", in that order, the same pair
 * LoginRequest includes in its login batch. No instance state is read, so every read of packed
 * returns an equal two-entry list.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// アイテム購入
    /// </summary>
    public class ShopProductRequest : ApiRequest
    {
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();

                // アイテム商品情報を取得
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("060001"));
                requestList.Add(new MessagePackObject(dic));

                // アイテム商品情報を取得
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("060002"));
                requestList.Add(new MessagePackObject(dic));

                return requestList;
            }
        }
    }
}
