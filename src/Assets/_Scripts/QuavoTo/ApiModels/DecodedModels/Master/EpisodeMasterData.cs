/*
 * Builds one EpisodeMasterData from a MessagePack map by walking its entries and copying each
 * recognised key into the matching property. Matching uses string.Equals, so key names must match
 * exactly, including case. Unrecognised keys are ignored, and any key absent from the map leaves
 * its property at null or 0. The order of entries in the map does not matter, since each key is
 * checked independently.
 */
using System;
using MsgPack;

#pragma warning disable 1591
namespace QuavoTo {
    public class EpisodeMasterData {
        public int EpisodeId { get; set; }
        public string key { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Read from the wire key "desc".
        /// </summary>
        public string description { get; set; }
        public int StoryId { get; set; }
        /// <summary>
        /// Read from the wire key "episode_type"; the number is stored unchanged.
        /// </summary>
        public int EpisodeTypeId { get; set; }
        public int ChapterNum { get; set; }
        public int DramaId { get; set; }

        public static EpisodeMasterData Unpack(MessagePackObject obj) {
            var episodemasterData = new EpisodeMasterData();
            // Every key is read with AsString, so the map is expected to use string keys only.
            foreach (var pair in obj.AsDictionary()) {
                var key = pair.Key.AsString();
                var value = pair.Value;
                if (string.Equals("episode_id", key)) {
                    episodemasterData.EpisodeId = value.AsInt32();
                }
                else if (string.Equals("key", key)) {
                    episodemasterData.key = value.AsString();
                }
                else if (string.Equals("title", key)) {
                    episodemasterData.title = value.AsString();
                }
                else if (string.Equals("desc", key)) {
                    episodemasterData.description = value.AsString();
                }
                else if (string.Equals("story_id", key)) {
                    episodemasterData.StoryId = value.AsInt32();
                }
                else if (string.Equals("episode_type", key)) {
                    episodemasterData.EpisodeTypeId = value.AsInt32();
                }
                else if (string.Equals("chapter_num", key)) {
                    episodemasterData.ChapterNum = value.AsInt32();
                }
                else if (string.Equals("drama_id", key)) {
                    episodemasterData.DramaId = value.AsInt32();
                }
            }
            return episodemasterData;
        }
    }
}
#pragma warning restore 1591
