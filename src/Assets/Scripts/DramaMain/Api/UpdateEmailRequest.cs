/*
 * Packs the email property into a "050012" entry, followed by a bare "050001" entry, so both go
 * out in one batch in that order. The email string is packed as given, with no format check on
 * this side.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// メールアドレス登録
    /// </summary>
    public class UpdateEmailRequest : ApiRequest
    {

        // email
        public string email { get; set; }

        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();

                // メールアドレス更新リクエスト
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050012"));
                dic.Add(new MessagePackObject("email"), new MessagePackObject(email));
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
