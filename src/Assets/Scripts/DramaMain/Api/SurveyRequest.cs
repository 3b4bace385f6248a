/*
 * Packs one "011003" entry: drama_id, episode_id and chapter_id as decimal strings, then every
 * pair from data with its value as a string, then desc. data must be non-null, because a foreach
 * over null throws NullReferenceException.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// アンケート回答投稿
    /// </summary>
    public class SurveyRequest : ApiRequest
    {
        // 作品ID
        public int drama_id;

        // エピソードID
        public int episode_id;

        // チャプターID
        public int chapter_id;

        // アンケート回答
        public Dictionary<string, int> data;

        // その他の意見
        public string desc;

        public override IList<MessagePackObject> packed
        {
            get
            {
                IList<MessagePackObject> requestList = new List<MessagePackObject>();
                MessagePackObjectDictionary surveyDic = new MessagePackObjectDictionary();
                surveyDic.Add(new MessagePackObject("id"), new MessagePackObject("011003"));
                surveyDic.Add(new MessagePackObject("drama_id"), new MessagePackObject(drama_id.ToString()));
                surveyDic.Add(new MessagePackObject("episode_id"), new MessagePackObject(episode_id.ToString()));
                surveyDic.Add(new MessagePackObject("chapter_id"), new MessagePackObject(chapter_id.ToString()));

                // Answers share the entry's key space, so a data key equal to "id", "drama_id",
                // "episode_id", "chapter_id" or "desc" makes Add throw ArgumentException. For
                // example, {"q1": 3} adds "q1" with the value "3".
                foreach (var keyValue in data)
                {
                    surveyDic.Add(new MessagePackObject(keyValue.Key), new MessagePackObject(keyValue.Value.ToString()));
                }

                surveyDic.Add(new MessagePackObject("desc"), new MessagePackObject(desc));
                requestList.Add(new MessagePackObject(surveyDic));
                return requestList;
            }
        }
    }
}
