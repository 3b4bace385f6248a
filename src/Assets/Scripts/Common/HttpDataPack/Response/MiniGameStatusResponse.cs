/*
 * Returns the UserMinigameStatus unpacked from the "013003" entry of a reply. When the reply lacks
 * that key it returns null, which callers must handle.
 */
using System;

using MsgPack;

namespace QuavoTo
{
    public class MiniGameStatusResponse : ApiResponse
    {

        public static UserMinigameStatus Unpack(MessagePackObject obj)
        {

            foreach (var pair in obj.AsDictionary())
            {

                string key = pair.Key.AsString();
                MessagePackObject value = pair.Value;

                if ("013003".Equals(key))
                {
                    return UserMinigameStatus.Unpack(value);
                }

            }
            return null;
        }


    }

}
