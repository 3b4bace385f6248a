using System.Collections.Generic;
using System.Linq;

using MsgPack;

namespace QuavoTo
{
    public class LocalProductsResponse : ApiResponse
    {
        public static void Unpack(MessagePackObject obj)
        {

            List<MessagePackObject> messageList = obj.AsDictionary().FirstOrDefault(D => D.Key ==
                (MessagePackObject)"080001".ToString()).Value.AsList().ToList();

            messageList.ForEach(ob =>
            {
                LocalProductMasterData localProduct = LocalProductMasterData.Unpack(ob);

                int dac = ob.AsList()[8].AsInt32();

                UserDataManager.Instance.LocalProducts[localProduct.ID] = dac;

                MasterDataManager.Instance.LocalProducts[localProduct.ID] = localProduct;
            });
        }
    }
}
