/*
 * Builds a DramaGroupData from a MessagePack map by matching known keys and ignoring the rest. The
 * "banner_list" array is turned into small dictionaries whose short wire keys become longer
 * readable ones.
 */
using System;
using System.Collections.Generic;
using MsgPack;
using UnityEngine;

namespace QuavoTo {
    public class DramaGroupData {
        public string Name { get; set; }
        public int DisplayType { get; set; }
        public List<Dictionary<string, int> > BannerList { get; set; }

        public static DramaGroupData Unpack(MessagePackObject obj) {
            DramaGroupData dramaGroup = new DramaGroupData();

            // Created before the loop, so BannerList is empty rather than null when the map has no
            // "banner_list".
            dramaGroup.BannerList = new List<Dictionary<string, int>>();

            foreach (KeyValuePair<MessagePackObject, MessagePackObject> _kvp in obj.AsDictionary()) {
                var _key = _kvp.Key.AsString();
                var _val = _kvp.Value;

                if (string.Equals("name", _key)) {
                    dramaGroup.Name = _val.AsString();
                } else if (string.Equals("type", _key)) {
                    dramaGroup.DisplayType = _val.AsInt32();
                } else if (string.Equals("banner_list", _key)) {
                    foreach (var item in _val.AsList()) {
                        // Each entry maps "dr", "ep" and "thumb" to "drama_id", "episode_id" and
                        // "thumbnail_type_id"; callers must read the long names.
                        Dictionary<string, int> banner = new Dictionary<string, int>();

                        banner["drama_id"] = item.AsDictionary()["dr"].AsInt32();
                        banner["episode_id"] = item.AsDictionary()["ep"].AsInt32();
                        banner["thumbnail_type_id"] = item.AsDictionary()["thumb"].AsInt32();

                        dramaGroup.BannerList.Add(banner);
                    }
                }
            }

            return dramaGroup;
        }
    }
}
