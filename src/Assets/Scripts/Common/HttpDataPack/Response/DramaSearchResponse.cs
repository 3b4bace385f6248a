/*
 * Unpacks drama search results from the "020005" entry of a reply into a list of
 * SimpleDramaMasterData. That entry is itself a list whose first element holds the dramas.
 * DramaList stays null when the key is missing.
 */
using System;
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{

    public class DramaSearchResponse : ApiResponse
    {


        public List<SimpleDramaMasterData> DramaList
        {
            get;
            set;
        }

        public static DramaSearchResponse Unpack(MessagePackObject obj)
        {

            DramaSearchResponse ret = new DramaSearchResponse();

            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
            {
                string key = pair.Key.AsString();
                MessagePackObject value = pair.Value;

                if (string.Equals("020005", key))
                {
                    IList<MessagePackObject> list = value.AsList();


                    ret.DramaList = new List<SimpleDramaMasterData>();

                    // Only element 0 is read, so any further elements are ignored. An empty
                    // "020005" list makes this index throw.
                    foreach (MessagePackObject item in list[0].AsList())
                    {
                        SimpleDramaMasterData dramaMasterData = SimpleDramaMasterData.Unpack(item);
                        ret.DramaList.Add(dramaMasterData);
                    }
                }
            }
            return ret;
        }
    }
}
