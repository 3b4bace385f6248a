/*
 * Passes the "050001" entry of a reply to UserDataManager.ResponseUserStatusRequest, the same
 * handler LoginResponse uses for that key. Other keys are ignored.
 */
using System;

using MsgPack;

namespace QuavoTo
{
    public class UserStatusResponse : ApiResponse
    {
        public static void Unpack(MessagePackObject obj)
        {
            foreach (var pair in obj.AsDictionary())
            {

                string key = pair.Key.AsString();
                MessagePackObject value = pair.Value;

                if ("050001".Equals(key))
                {
                    UserDataManager.Instance.ResponseUserStatusRequest(value);
                }
            }
        }
    }
}
