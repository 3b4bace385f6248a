/*
 * Returns the UserAdBonusResult unpacked from the "013002" entry of a reply. When the reply has no
 * such key it returns null, so callers must check for null.
 */
using System;

using MsgPack;

namespace QuavoTo
{

    public class MiniGameAdBonusResponse : ApiResponse
    {
        public static UserAdBonusResult Unpack(MessagePackObject obj)
        {

            foreach (var pair in obj.AsDictionary())
            {
                string key = pair.Key.AsString();
                MessagePackObject value = pair.Value;

                if ("013002".Equals(key))
                {
                    return UserAdBonusResult.Unpack(value);
                }

            }
            return null;
        }
    }
}
