/*
 * Builds one LocalProductMasterData from a MessagePack array whose meaning is fixed by position
 * rather than by key.
 */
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

        public static LocalProductMasterData Unpack(MessagePackObject product) {
            // Elements 0 through 7 map in order to ID, Key, TypeID, DramaId, EpisodeId, ChapterId,
            // Rubies and Tickets. The array therefore needs at least eight elements, and any
            // reordering on the sending side shifts every field. Extra elements beyond the eighth
            // are ignored.
            var sdata = new LocalProductMasterData() {
                ID = product.AsList()[0].AsInt32(),
                Key = product.AsList()[1].AsString(),
                TypeID = product.AsList()[2].AsInt32(),
                DramaId = product.AsList()[3].AsInt32(),
                EpisodeId = product.AsList()[4].AsInt32(),
                ChapterId = product.AsList()[5].AsInt32(),
                Rubies = product.AsList()[6].AsInt32(),
                Tickets = product.AsList()[7].AsInt32()
            };
            return sdata;
        }
    }
}
#pragma warning restore 1591
