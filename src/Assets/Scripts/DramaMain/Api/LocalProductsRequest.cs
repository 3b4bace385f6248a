/*
 * Packs a single "080001" entry from TypeID, DramaID, EpisodeID and ChapterID, each converted to
 * its decimal string. An unset ID is sent as "0" rather than being left out.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// 商品一覧
    /// </summary>
    public class LocalProductsRequest : ApiRequest
    {
        // タイプID
        public int TypeID { get; set; }
        public int DramaID { get; set; }
        public int UserID { get; set; }
        public int EpisodeID { get; set; }
        public int ChapterID { get; set; }
        public override IList<MessagePackObject> packed
        {
            get
            {
                // A new list and dictionary are built on every read of packed. Changing the ID
                // properties and reading again gives a request with the new values.
                List<MessagePackObject> requestList = new List<MessagePackObject>();
                MessagePackObjectDictionary productsDic = new MessagePackObjectDictionary();
                productsDic.Add(new MessagePackObject("id"), new MessagePackObject("080001"));
                productsDic.Add(new MessagePackObject("type_id"), new MessagePackObject(TypeID.ToString()));
                productsDic.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaID.ToString()));
                productsDic.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeID.ToString()));
                productsDic.Add(new MessagePackObject("chapter_id"), new MessagePackObject(ChapterID.ToString()));
                requestList.Add(new MessagePackObject(productsDic));
                return requestList;
            }
        }
    }
}
