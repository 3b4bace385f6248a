/*
 * Packs four entries in order: a "050016" entry with the drama, episode, chapter and save-slot
 * IDs; a bare "050001" entry; a "050005" entry with the drama and episode IDs; and a "050014"
 * entry with only the drama ID. All IDs are packed as decimal strings from the same properties, so
 * every entry refers to the same drama.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// ユーザー開発用ストーリーオープンリクエスト
    /// </summary>
    public class UserDebugStoryOpenRequest : ApiRequest
    {
        /// <summary>
        /// 作品ID
        /// </summary>
        public int DramaId { get; set; }

        /// <summary>
        /// エピソードID
        /// </summary>
        public int EpisodeId { get; set; }

        /// <summary>
        /// チャプターID
        /// </summary>
        public int ChapterId { get; set; }

        /// <summary>
        /// セーブデータのスロットID
        /// </summary>
        public int SaveSlot { get; set; }

        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();

                // 開発用ストーリー開放リクエスト
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050016"));
                dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
                dic.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeId.ToString()));
                dic.Add(new MessagePackObject("chapter_id"), new MessagePackObject(ChapterId.ToString()));
                // save_slot appears only in this first entry. The later entries narrow the scope,
                // dropping chapter_id and then episode_id.
                dic.Add(new MessagePackObject("save_slot"), new MessagePackObject(SaveSlot.ToString()));
                requestList.Add(new MessagePackObject(dic));

                // ユーザーステータスリクエスト
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
                requestList.Add(new MessagePackObject(dic));

                dic = new MessagePackObjectDictionary();
                // This entry uses the same DramaId and EpisodeId as the first one; for DramaId 3
                // and EpisodeId 7 it packs "3" and "7".
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050005"));
                dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
                dic.Add(new MessagePackObject("episode_id"), new MessagePackObject(EpisodeId.ToString()));
                requestList.Add(new MessagePackObject(dic));

                dic = new MessagePackObjectDictionary();
                // Only drama_id is sent here, so this entry is the same for every episode and
                // chapter of one drama.
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050014"));
                dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(DramaId.ToString()));
                requestList.Add(new MessagePackObject(dic));

                return requestList;
            }
        }
    }
}
