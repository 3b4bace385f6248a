/*
 * Turns each string in ApiIdList into an entry holding only that "id", keeping list order; for
 * example, ["050001", "060001"] packs as two single-key entries.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// Apiリクエストを詰めて送りたいだけのリクエスト。パラメータ指定なし
    /// </summary>
    public class SimpleApiRequest : ApiRequest
    {
        public List<string> ApiIdList { get; set; }
        public override IList<MessagePackObject> packed
        {
            get
            {
                IList<MessagePackObject> requestList = new List<MessagePackObject>();
                // ApiIdList must be set, since a null list throws NullReferenceException here. An
                // empty list yields an empty request, and duplicate ids produce repeated entries.
                foreach (string id in ApiIdList)
                {
                    MessagePackObjectDictionary dicTmp = new MessagePackObjectDictionary();
                    dicTmp.Add(new MessagePackObject("id"), new MessagePackObject(id));
                    requestList.Add(new MessagePackObject(dicTmp));
                }
                return requestList;
            }
        }
    }
}
