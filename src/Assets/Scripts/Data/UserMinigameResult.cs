/*
 * Turns a MessagePack map into a minigame result holding point, prize, ad and adnetwork values.
 */
using MsgPack;
using Newtonsoft.Json.Linq;

namespace QuavoTo
{
    public class UserMinigameResult
    {
        // ポイント数
        public int Point = 0;
        // 景品ID
        public int PrizeID = 0;
        // 広告を見たか
        public int Ad = 0;
        // 広告を見た機能
        public string AdNetwork = null;

        /// <summary>
        /// Walks every key of the map with a case-sensitive comparison. Unknown keys are skipped,
        /// and missing ones keep the defaults of 0 and null. obj is read as a map directly.
        /// </summary>
        public static UserMinigameResult Unpack(MessagePackObject obj)
        {
            var result = new UserMinigameResult();
            foreach (var d in obj.AsDictionary())
            {
                string key = d.Key.AsString();
                MessagePackObject value = d.Value;

                if (string.Equals("point", key))
                {
                    result.Point = value.AsInt32();
                }
                else if (string.Equals("prize", key))
                {
                    result.PrizeID = value.AsInt32();
                }
                else if (string.Equals("ad", key))
                {
                    result.Ad = value.AsInt32();
                }
                else if (string.Equals("adnetwork", key))
                {
                    result.AdNetwork = value.AsString();
                }
            }
            return result;
        }
    }
}
