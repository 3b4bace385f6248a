/*
 * Turns a MessagePack map with game and badge keys into a minigame status.
 */
using MsgPack;
using Newtonsoft.Json.Linq;

namespace QuavoTo
{
    public class UserMinigameStatus
    {
        // ゲーム名
        public string Game = "";
        // バッジ表示
        public bool Badge = false;

        public static UserMinigameStatus Unpack(MessagePackObject obj)
        {
            var result = new UserMinigameStatus();
            // A payload that is not a map, such as nil, yields an all-default status, with an
            // empty Game and Badge false, instead of failing. Unknown keys inside a map are
            // skipped.
            if (obj.IsDictionary)
            {
                foreach (var d in obj.AsDictionary())
                {
                    string key = d.Key.AsString();
                    MessagePackObject value = d.Value;
                    if (string.Equals("game", key))
                    {
                        result.Game = value.AsString();
                    }
                    else if (string.Equals("badge", key))
                    {
                        result.Badge = value.AsBoolean();
                    }
                }
            }
            return result;
        }
    }
}
