/*
 * Unpacks the "020002" list of a reply into a dictionary of DramaResourceMasterData keyed by each
 * resource's Hash. When the key is absent, resources stays null rather than empty.
 */
using System;
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{

    public class DramaResourceResponse : ApiResponse
    {

        public Dictionary<string, DramaResourceMasterData> resources
        {
            get;
            set;
        }

        public static DramaResourceResponse Unpack(MessagePackObject obj)
        {

            DramaResourceResponse ret = new DramaResourceResponse();

            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
            {
                string key = pair.Key.AsString();
                MessagePackObject value = pair.Value;

                if (string.Equals("020002", key))
                {
                    ret.resources = new Dictionary<string, DramaResourceMasterData>();

                    foreach (MessagePackObject item in value.AsList())
                    {
                        DramaResourceMasterData resource = DramaResourceMasterData.Unpack(item);
                        // Dictionary.Add throws ArgumentException when two resources share a Hash,
                        // so the hashes within one reply must be unique.
                        ret.resources.Add(resource.Hash, resource);
                    }
                }
            }
            return ret;
        }
    }
}
