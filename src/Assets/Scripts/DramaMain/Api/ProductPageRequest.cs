/*
 * Packs one "020001" entry carrying drama_id as a decimal string; for example, drama_id 12 becomes
 * "12". LoginRequest sends the same id with package_name instead, so the key set depends on which
 * request builds it.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class ProductPageRequest : ApiRequest
    {
        // 作品ID
        public int drama_id { get; set; }

        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();

                // 作品詳細を取得
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("020001"));
                dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(drama_id.ToString()));
                requestList.Add(new MessagePackObject(dic));

                return requestList;
            }
        }
    }
}
