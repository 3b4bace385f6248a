/*
 * Builds the batch sent when a language is chosen: a "050007" entry carrying language_id, then a
 * bare "050001" entry. A third "070002" entry, also carrying language_id, is added only when
 * MasterDataManager cannot load local i18n data for that language. The packed getter therefore
 * yields two or three entries, depending on local state at the moment it is read.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class LanguageSelectRequest : ApiRequest
    {
        // パラメータリスト
        public int language_id { get; set; }

        public override IList<MessagePackObject> packed
        {
            get
            {
                IList<MessagePackObject> requestList = new List<MessagePackObject>();

                // 言語設定
                MessagePackObjectDictionary setLanguageDic = new MessagePackObjectDictionary();
                setLanguageDic.Add(new MessagePackObject("id"), new MessagePackObject("050007"));
                setLanguageDic.Add(new MessagePackObject("language_id"), new MessagePackObject(language_id.ToString()));
                requestList.Add(new MessagePackObject(setLanguageDic));

                // ユーザーステータスリクエスト
                MessagePackObjectDictionary userStatusDic = new MessagePackObjectDictionary();
                userStatusDic.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
                requestList.Add(new MessagePackObject(userStatusDic));

                // ローカルの言語データを読み込めなければ取得
                if (!SingletonMonoBehaviour<MasterDataManager>.Instance.LoadLocalI18n(language_id))
                {
                    MessagePackObjectDictionary i18nDic = new MessagePackObjectDictionary();
                    i18nDic.Add(new MessagePackObject("id"), new MessagePackObject("070002"));
                    i18nDic.Add(new MessagePackObject("language_id"), new MessagePackObject(language_id.ToString()));
                    requestList.Add(new MessagePackObject(i18nDic));
                }
                return requestList;
            }
        }
    }
}
