/*
 * Builds a two-entry MessagePack batch with no parameters. The first entry is the "050018" id,
 * followed by "050001", whose reply UserStatusResponse passes to ResponseUserStatusRequest.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class VideoBonusRequest : ApiRequest
    {
        /// <summary>
        /// A new list and new dictionaries are built on each read, so the same instance can be
        /// packed repeatedly with identical results.
        /// </summary>
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> ret = new List<MessagePackObject>();

                MessagePackObjectDictionary data = new MessagePackObjectDictionary();

                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050018"));      // endpoint.

                ret.Add(new MessagePackObject(data));

                data = new MessagePackObjectDictionary();

                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050001"));	// endpoint.

                ret.Add(new MessagePackObject(data));

                return ret;

            }
        }

        public VideoBonusRequest()
        {
        }

    }

}
