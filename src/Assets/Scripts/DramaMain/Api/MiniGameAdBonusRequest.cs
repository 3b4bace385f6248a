/*
 * Packs a two-entry batch: a bare "013002" entry followed by a bare "050001" entry. It takes no
 * parameters, so every read of packed produces the same content. MiniGameStartRequest has the same
 * shape, with "013001" in first place.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// ミニゲーム広告リワード取得
    /// </summary>
    public class MiniGameAdBonusRequest : ApiRequest
    {
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("013002"));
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
