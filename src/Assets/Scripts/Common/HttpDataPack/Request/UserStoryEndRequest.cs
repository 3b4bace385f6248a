/*
 * Builds the MessagePack batch sent when a story ends. The batch is a list of three dictionaries,
 * each holding an endpoint id under "id" plus its parameters, all read from one UserSaveData. The
 * first entry sends the drama, episode and chapter position. The second repeats the full save
 * fields, including the rollback data serialized as JSON. The third sends only the id "050001",
 * the key whose reply UserStatusResponse hands to ResponseUserStatusRequest. The reply to the
 * first entry's id "050017" is the key UserStoryEndResponse looks for.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class UserStoryEndRequest : ApiRequest
    {
        /// <summary>
        /// Must be set before packed is read, because the getter dereferences it and its Data with
        /// no null check.
        /// </summary>
        public UserSaveData SaveData
        {
            get;
            set;
        }

        /// <summary>
        /// Rebuilt on every read, so changes made to SaveData between reads show up in the next
        /// payload. Numeric fields are sent as decimal strings, for example a ChapterId of 3
        /// becomes "3".
        /// </summary>
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> ret = new List<MessagePackObject>();

                MessagePackObjectDictionary data = new MessagePackObjectDictionary();

                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050017"));      // endpoint.
                data.Add(new MessagePackObject(@"drama_id"), new MessagePackObject(SaveData.DramaId.ToString())); // drama id.
                data.Add(new MessagePackObject(@"episode_id"), new MessagePackObject(SaveData.EpisodeId.ToString())); // episode id.
                data.Add(new MessagePackObject(@"chapter_id"), new MessagePackObject(SaveData.ChapterId.ToString())); // chapter id

                ret.Add(new MessagePackObject(data));

                // A fresh dictionary is needed because the previous one is already wrapped in ret;
                // adding to it would put these keys into the first entry.
                data = new MessagePackObjectDictionary();

                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050004"));      // endpoint id.
                data.Add(new MessagePackObject(@"drama_id"), new MessagePackObject(SaveData.DramaId.ToString()));	// drama id.
                data.Add(new MessagePackObject(@"episode_id"), new MessagePackObject(SaveData.EpisodeId.ToString()));	// episode id.
                data.Add(new MessagePackObject(@"story_id"), new MessagePackObject(SaveData.StoryId.ToString()));	// story id.
                data.Add(new MessagePackObject(@"point"), new MessagePackObject(SaveData.Point.ToString()));
                data.Add(new MessagePackObject(@"chapter_id"), new MessagePackObject(SaveData.ChapterId.ToString()));  // chapter id.
                data.Add(new MessagePackObject(@"command_id"), new MessagePackObject(SaveData.CommandId.ToString())); // command id.
                data.Add(new MessagePackObject(@"save_slot"), new MessagePackObject(SaveData.SaveSlot.ToString())); // save slot.
                data.Add(new MessagePackObject(@"data"), new MessagePackObject(SaveData.Data.ToJson())); // rollback data json.

                ret.Add(new MessagePackObject(data));

                data = new MessagePackObjectDictionary();

                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050001"));	// endpoint number.

                ret.Add(new MessagePackObject(data));

                return ret;
            }
        }

        public UserStoryEndRequest()
        {

        }

    }

}
