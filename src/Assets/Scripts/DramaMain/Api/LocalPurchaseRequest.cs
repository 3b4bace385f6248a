/*
 * Packs three entries in order: a "080002" entry built from Data and productNum, a "080001" entry
 * reusing Data's drama and episode IDs, and a bare "050001" entry. Data must be set before packed
 * is read, since a null Data throws NullReferenceException at the first Data access.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// アイテム購入
    /// </summary>
    public class LocalPurchaseRequest : ApiRequest
    {

        // モデルデータ
        public LocalProductMasterData Data { get; set; }

        // 数量
        public int productNum { get; set; }

        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();

                // 購入
                MessagePackObjectDictionary purchaseDic = new MessagePackObjectDictionary();
                purchaseDic.Add(new MessagePackObject("id"), new MessagePackObject("080002"));
                // Only the product key is turned into a string here. The drama, episode and
                // chapter IDs and productNum are passed as they are, so their packed type follows
                // the C# types of those members rather than being text as in LocalProductsRequest.
                purchaseDic.Add(new MessagePackObject("product_key"), new MessagePackObject(Data.Key.ToString()));
                purchaseDic.Add(new MessagePackObject("drama_id"), new MessagePackObject(Data.DramaId));
                purchaseDic.Add(new MessagePackObject("episode_id"), new MessagePackObject(Data.EpisodeId));
                purchaseDic.Add(new MessagePackObject("chapter_id"), new MessagePackObject(Data.ChapterId));
                purchaseDic.Add(new MessagePackObject("product_num"), new MessagePackObject(productNum));
                requestList.Add(new MessagePackObject(purchaseDic));

                // 商品一覧
                MessagePackObjectDictionary productsDic = new MessagePackObjectDictionary();
                // This "080001" entry carries only episode_id and drama_id, with no type_id or
                // chapter_id, unlike the one LocalProductsRequest builds.
                productsDic.Add(new MessagePackObject("id"), new MessagePackObject("080001"));
                productsDic.Add(new MessagePackObject("episode_id"), new MessagePackObject(Data.EpisodeId));
                productsDic.Add(new MessagePackObject("drama_id"), new MessagePackObject(Data.DramaId));
                requestList.Add(new MessagePackObject(productsDic));

                // ユーザーステータスリクエスト
                MessagePackObjectDictionary userStatusDic = new MessagePackObjectDictionary();
                userStatusDic.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
                requestList.Add(new MessagePackObject(userStatusDic));
                return requestList;
            }
        }
    }
}
