using MsgPack;

#pragma warning disable 1591
namespace QuavoTo {
    public class LocalProductMasterData {
        public int ID { get; set; }
        public string Key { get; set; }
        public int TypeID { get; set; }
        public int DramaId { get; set; }
        public int EpisodeId { get; set; }
        public int ChapterId { get; set; }
        public int Rubies { get; set; }
        public int Tickets { get; set; }

        public static LocalProductMasterData Unpack(MessagePackObject Product) {
            var sdata = new LocalProductMasterData() {
                ID = Product.AsList()[0].AsInt32(),
                Key = Product.AsList()[1].AsString(),
                TypeID = Product.AsList()[2].AsInt32(),
                DramaId = Product.AsList()[3].AsInt32(),
                EpisodeId = Product.AsList()[4].AsInt32(),
                ChapterId = Product.AsList()[5].AsInt32(),
                Rubies = Product.AsList()[6].AsInt32(),
                Tickets = Product.AsList()[7].AsInt32()
            };
            return sdata;
        }
    }
}
#pragma warning restore 1591
