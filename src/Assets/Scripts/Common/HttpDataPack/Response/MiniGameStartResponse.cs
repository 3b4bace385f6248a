/*
 * Returns the UserMinigameResult unpacked from the "013001" entry of a reply. When the key is
 * absent it returns null, which callers must handle.
 */
using System;

using MsgPack;

namespace QuavoTo
{

    public class MiniGameStartResponse : ApiResponse
    {
        public static UserMinigameResult Unpack(MessagePackObject obj)
        {

            foreach (var pair in obj.AsDictionary())
            {

                string key = pair.Key.AsString();
                MessagePackObject value = pair.Value;

                if ("013001".Equals(key))
                {
                    return UserMinigameResult.Unpack(value);
                }

            }
            return null;
        }
    }
}
