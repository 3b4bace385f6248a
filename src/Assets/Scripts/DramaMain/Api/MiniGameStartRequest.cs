/*
 * Packs a bare "013001" entry followed by a bare "050001" entry, with no parameters, so the
 * content is the same on every read of packed. The second dictionary is a new instance because
 * reusing the first would need a second "id" key.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// ミニゲーム開始
    /// </summary>
    public class MiniGameStartRequest : ApiRequest
    {
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("013001"));
                requestList.Add(new MessagePackObject(dic));

                // ユーザーステータスリクエスト
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
                requestList.Add(new MessagePackObject(dic));
                return requestList;
            }
        }
    }
}
