/*
 * Builds one ShopProductMasterData from a positional MessagePack array made of six required
 * elements followed by an optional group of three.
 */
using MsgPack;

#pragma warning disable 1591
namespace QuavoTo {
    public class ShopProductMasterData {
        public int ShopProductId { get; set; }
        public int AssetGroupId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Sku { get; set; }
        public string Price { get; set; }
        public int Num { get; set; }
        public int Bonus { get; set; }
        public bool DealFlg { get; set; }

        public static ShopProductMasterData Unpack(MessagePackObject obj) {
            var sdata = new ShopProductMasterData();
            // Elements 0 to 5 are read in order as ShopProductId, AssetGroupId, Title,
            // Description, Sku and Price; a list with fewer than six elements makes the indexing
            // fail.
            var list = obj.AsList();
            var i = 0;
            sdata.ShopProductId = list[i].AsInt32();
            i++;
            sdata.AssetGroupId = list[i].AsInt32();
            i++;
            sdata.Title = list[i].AsString();
            i++;
            sdata.Description = list[i].AsString();
            i++;
            sdata.Sku = list[i].AsString();
            i++;
            sdata.Price = list[i].AsString();
            i++;

            //pass newly added fields if they dont exist
            if (list.Count > i) {
                sdata.Num = list[i].AsInt32();
                i++;
                sdata.Bonus = list[i].AsInt32();
                i++;
                sdata.DealFlg = list[i].AsBoolean();
                i++;
            }

            return sdata;
        }
    }
}
#pragma warning restore 1591
