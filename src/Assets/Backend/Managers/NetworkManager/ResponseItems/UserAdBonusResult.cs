/*
 * Turns a MessagePack map from a server response into a UserAdBonusResult by copying the integer
 * under the "point" key into Point.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{ 
    public class UserAdBonusResult
    {
        public int Point;

        public static UserAdBonusResult Unpack(
            MessagePackObject obj)
        {
            var answer = new UserAdBonusResult();

            foreach(
                KeyValuePair<MessagePackObject, MessagePackObject> entry in obj.AsDictionary())
            {
                string key = entry.Key.AsString();
                MessagePackObject val = entry.Value;

                // Keys match case-sensitively, and any other key is ignored. When "point" is
                // absent, Point stays 0.
                if (string.Equals("point",key))
                {
                    answer.Point = val.AsInt32();
                }
            }
            return answer;
        }
    }
}
