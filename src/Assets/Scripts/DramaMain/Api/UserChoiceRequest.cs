/*
 * Packs a single "011001" entry describing one choice: the drama, episode and chapter IDs, the
 * choice key and text, the choice command ID, the ruby count, and the question text and command
 * ID. All int fields are converted with ToString, so defaults are sent as "0". String fields are
 * passed as they stand.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// ユーザー選択を通知する
    /// 作品のサーバー送信取得コマンド含む
    /// </summary>
    public class UserChoiceRequest : ApiRequest
    {
        // 作品ID
        public int drama_id;

        // エピソードID
        public int episode_id;

        // チャプターID
        public int chapter_id;

        // 選択固有キー
        public string key;

        // 選択名
        public string choice_text;

        // その選択肢のシーン番号 default=0
        public int choice_command_id;

        //選択に必要なルビー数
        public int ruby_num;

        // 本格派モードの場合問のテキスト、そうでなければnull
        public string question_text;

        // 本格派モードの場合問に対する回答のシーン番号、そうでなければ0
        public int question_command_id;

        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();

                // All ten keys, counting "id", are always added, so fields unrelated to the
                // current mode are still sent with their current values rather than left out.
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("011001"));
                dic.Add(new MessagePackObject("drama_id"), new MessagePackObject(drama_id.ToString()));
                dic.Add(new MessagePackObject("episode_id"), new MessagePackObject(episode_id.ToString()));
                dic.Add(new MessagePackObject("chapter_id"), new MessagePackObject(chapter_id.ToString()));
                dic.Add(new MessagePackObject("key"), new MessagePackObject(key));
                dic.Add(new MessagePackObject("choice_text"), new MessagePackObject(choice_text));
                dic.Add(new MessagePackObject("choice_command_id"), new MessagePackObject(choice_command_id.ToString()));
                dic.Add(new MessagePackObject("ruby_num"), new MessagePackObject(ruby_num.ToString()));
                // question_text and question_command_id are added whether or not they are set; an
                // unset question_command_id is sent as "0".
                dic.Add(new MessagePackObject("question_text"), new MessagePackObject(question_text));
                dic.Add(new MessagePackObject("question_command_id"), new MessagePackObject(question_command_id.ToString()));
                requestList.Add(new MessagePackObject(dic));
                return requestList;
            }
        }
    }
}
