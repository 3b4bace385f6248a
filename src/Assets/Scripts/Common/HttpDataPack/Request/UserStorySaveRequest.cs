/*
 * Builds the MessagePack batch that saves story progress, choosing entries from two optional
 * inputs. A "050004" entry with the full save fields is added only when SaveData exists and is
 * dirty. A "050015" entry with the drama nickname is added only when DramaSaveData exists and is
 * dirty. An "011006" entry with position and volume levels is added whenever SaveData exists. The
 * result therefore holds zero to three entries, and is empty when both inputs are null. IsDirty is
 * only read here, never cleared.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class UserStorySaveRequest : ApiRequest
    {
        /// <summary>
        /// Null is allowed; it suppresses both the full save entry and the volume entry.
        /// </summary>
        public UserSaveData SaveData
        {
            get;
            set;
        }

        public UserDramaSaveData DramaSaveData
        {
            get;
            set;
        }

        public override IList<MessagePackObject> packed
        {
            get
            {
                // Entries are appended in a fixed order: save, nickname, volume. Any of them may
                // be missing, so an entry's index depends on which earlier conditions held.
                IList<MessagePackObject> ret = new List<MessagePackObject>();

                MessagePackObjectDictionary data = new MessagePackObjectDictionary();

                // A clean SaveData skips only this entry; it still produces the volume entry
                // below.
                if (this.SaveData != null && this.SaveData.IsDirty == true)
                {
                    data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050004"));      // endpoint id.
                    data.Add(new MessagePackObject(@"drama_id"), new MessagePackObject(this.SaveData.DramaId.ToString()));	// drama id.
                    data.Add(new MessagePackObject(@"episode_id"), new MessagePackObject(this.SaveData.EpisodeId.ToString()));	// episode id.
                    data.Add(new MessagePackObject(@"story_id"), new MessagePackObject(this.SaveData.StoryId.ToString()));	// story id.
                    data.Add(new MessagePackObject(@"point"), new MessagePackObject(this.SaveData.Point.ToString()));
                    data.Add(new MessagePackObject(@"chapter_id"), new MessagePackObject(this.SaveData.ChapterId.ToString()));  // chapter id.
                    data.Add(new MessagePackObject(@"command_id"), new MessagePackObject(this.SaveData.CommandId.ToString())); // command id.
                    data.Add(new MessagePackObject(@"save_slot"), new MessagePackObject(this.SaveData.SaveSlot.ToString())); // save slot.

                    // The rollback data is optional. When Data is null the "data" key is left out
                    // entirely rather than sent empty.
                    if (this.SaveData.Data != null)
                    {
                        data.Add(new MessagePackObject(@"data"), new MessagePackObject(this.SaveData.Data.ToJson())); // rollback data json.
                    }
                    ret.Add(new MessagePackObject(data));
                }

                if (this.DramaSaveData != null && this.DramaSaveData.IsDirty == true)
                {
                    // A new dictionary is required because the first one may already be wrapped in
                    // ret.
                    data = new MessagePackObjectDictionary();

                    data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"050015"));      // endpoint id.
                    data.Add(new MessagePackObject(@"drama_id"), new MessagePackObject(this.DramaSaveData.DramaId.ToString()));	// drama id.
                    data.Add(new MessagePackObject(@"nickname"), new MessagePackObject(this.DramaSaveData.NickName.ToString()));	// user nick name.

                    ret.Add(new MessagePackObject(data));
                }

                if (this.SaveData != null)
                {
                    data = new MessagePackObjectDictionary();

                    data.Add(new MessagePackObject(@"id"), new MessagePackObject(@"011006"));      // endpoint id.

                    // Turns the device volume into a fraction of its maximum, for example 6 of 15
                    // gives 0.4. A maximum of 0 or less yields 0 instead of dividing by zero.
                    float systemVolume = DeviceUtil.GetMaxVolume() > 0.0f ? DeviceUtil.GetVolume() / DeviceUtil.GetMaxVolume() : 0.0f;

                    float appVolume = AudioManager.GetVolume(AudioGroup.GroupType.Master);

                    data.Add(new MessagePackObject(@"drama_id"), new MessagePackObject(this.SaveData.DramaId.ToString()));	// drama id.
                    data.Add(new MessagePackObject(@"episode_id"), new MessagePackObject(this.SaveData.EpisodeId.ToString()));	// episode id.
                    data.Add(new MessagePackObject(@"chapter_id"), new MessagePackObject(this.SaveData.ChapterId.ToString()));  // chapter id.
                    // Invariant culture keeps the decimal separator as "." on every device locale,
                    // so 0.4 is never sent as "0,4".
                    data.Add(new MessagePackObject(@"systemvol"), new MessagePackObject(systemVolume.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    data.Add(new MessagePackObject(@"appvol"), new MessagePackObject(appVolume.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                    ret.Add(new MessagePackObject(data));
                }

                return ret;
            }
        }

        public UserStorySaveRequest()
        {

        }

    }

}
