/*
 * Builds the same four-entry MessagePack batch as UserStoryOpenRequest, but with "050009" instead
 * of "050008" as the first id. That first entry carries drama, episode, chapter and save slot. It
 * is followed by a bare "050001" entry, a "050005" entry with drama and episode, and a "050014"
 * entry with the drama only. Every value comes from the four properties set on the instance.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class UserStoryRestartRequest : ApiRequest
    {
        /// <summary>
        /// Each id defaults to 0 if never set and is sent as a decimal string, for example 12
        /// becomes "12".
        /// </summary>
        public int DramaId
        {
            get;
            set;
        }
        public int EpisodeId
        {
            get;
            set;
        }
        public int ChapterId
        {
            get;
            set;
        }
        public int SaveSlot
        {
            get;
            set;
        }

        /// <summary>
        /// Rebuilt on each read. A new dictionary is created per entry so no entry picks up another
        /// entry's keys.
        /// </summary>
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> ret = new List<MessagePackObject>();

                MessagePackObjectDictionary data = new MessagePackObjectDictionary();

                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050009"));      // endpoint.

                data.Add(new MessagePackObject(@"drama_id"), new MessagePackObject(this.DramaId.ToString())); // drama id.

                data.Add(new MessagePackObject(@"episode_id"), new MessagePackObject(this.EpisodeId.ToString())); // episode id

                data.Add(new MessagePackObject(@"chapter_id"), new MessagePackObject(this.ChapterId.ToString()));  // chapter number.

                data.Add(new MessagePackObject(@"save_slot"), new MessagePackObject(this.SaveSlot.ToString())); // save slot.

                ret.Add(new MessagePackObject(data));

                data = new MessagePackObjectDictionary();

                // This entry carries no parameters, only the id.
                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050001"));	// endpoint.

                ret.Add(new MessagePackObject(data));

                data = new MessagePackObjectDictionary();

                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050005"));	// endpoint.

                data.Add(new MessagePackObject(@"drama_id"), new MessagePackObject(this.DramaId.ToString()));	// drama id.

                data.Add(new MessagePackObject(@"episode_id"), new MessagePackObject(this.EpisodeId.ToString()));	// episode id.

                ret.Add(new MessagePackObject(data));

                data = new MessagePackObjectDictionary();

                data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050014"));      // endpoint.

                data.Add(new MessagePackObject(@"drama_id"), new MessagePackObject(this.DramaId.ToString())); // drama id.

                ret.Add(new MessagePackObject(data));

                return ret;
            }
        }

        public UserStoryRestartRequest()
        {

        }

    }

}
