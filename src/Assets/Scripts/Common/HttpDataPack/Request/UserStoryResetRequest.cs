/*
 * Builds a one-entry MessagePack batch for the "050006" endpoint, carrying the drama, episode and
 * save slot of a UserSaveData as strings.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class UserStoryResetRequest : ApiRequest
    {
        /// <summary>
        /// Must be non-null when packed is read. Only DramaId, EpisodeId and SaveSlot are read, so
        /// chapter, command, point and rollback data are not sent.
        /// </summary>
        public UserSaveData SaveData
        {
            get;
            set;
        }

        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> ret = new List<MessagePackObject>();

                MessagePackObjectDictionary data = new MessagePackObjectDictionary();

                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050006"));      // endpoint.

                data.Add(new MessagePackObject(@"drama_id"), new MessagePackObject(SaveData.DramaId.ToString())); // drama id.

                data.Add(new MessagePackObject(@"episode_id"), new MessagePackObject(SaveData.EpisodeId.ToString())); // episode id.

                data.Add(new MessagePackObject(@"save_slot"), new MessagePackObject(SaveData.SaveSlot.ToString())); // save slot id.

                ret.Add(new MessagePackObject(data));

                return ret;
            }
        }

        public UserStoryResetRequest()
        {

        }

    }

}
