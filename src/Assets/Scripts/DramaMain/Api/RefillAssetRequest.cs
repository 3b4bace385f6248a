/*
 * Packs two parameterless entries, "050011" then "050001", into a fresh list on each read of
 * packed. Each entry gets its own dictionary, since one dictionary can hold only one "id" key.
 * Nothing is read from instance state, so the output never varies.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// コイン移行リクエスト
    /// </summary>
    public class RefillAssetRequest : ApiRequest
    {
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();

                // 課金情報リフレッシュ
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050011"));
                requestList.Add(new MessagePackObject(dic));

                // ユーザーステータス取得
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
                requestList.Add(new MessagePackObject(dic));

                return requestList;
            }
        }
    }
}
