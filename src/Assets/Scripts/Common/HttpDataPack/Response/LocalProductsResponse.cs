/*
 * Loads local products from the "080001" entry of a reply into both UserDataManager and
 * MasterDataManager, keyed by product ID. Each item is unpacked as LocalProductMasterData, and the
 * item's ninth element is taken as the owned count.
 */
using System.Collections.Generic;
using System.Linq;

using MsgPack;

namespace QuavoTo
{
    public class LocalProductsResponse : ApiResponse
    {
        public static void Unpack(MessagePackObject obj)
        {

            List<MessagePackObject> messageList = obj.AsDictionary().FirstOrDefault(pair => pair.Key ==
                "080001").Value.AsList().ToList();

            messageList.ForEach(item =>
            {
                LocalProductMasterData localProduct = LocalProductMasterData.Unpack(item);

                // Index 8 must exist and hold an integer; for example, an item whose element 8 is
                // 3 records 3 owned.
                int ownedNum = item.AsList()[8].AsInt32();

                UserDataManager.Instance.LocalProducts[localProduct.ID] = ownedNum;

                MasterDataManager.Instance.LocalProducts[localProduct.ID] = localProduct;
            });
        }
    }
}
