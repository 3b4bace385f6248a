/*
 * Decodes a MessagePack array of maps into a list of ManifestData, one entry per map, kept in
 * array order. Each map is read entry by entry with exact, case-sensitive key matching. Unknown
 * keys are skipped, and a key missing from the map leaves its field at its default of null or 0.
 */
using System;
using System.Collections.Generic;
using MsgPack;

#pragma warning disable 1591
namespace QuavoTo {
    [Serializable]
    public class ManifestData {
        public int drama_id;
        public string url;
        public string hash;
        /// <summary>
        /// Filled from the wire key "key", not from "encryption_key".
        /// </summary>
        public string encryption_key;
        public string version;
        public int serial;

        /// <summary>
        /// obj must be an array whose elements are all maps; an empty array yields an empty list.
        /// </summary>
        public static List<ManifestData> Unpack(MessagePackObject obj) {
            var datalist = new List<ManifestData>();
            foreach (var item in obj.AsList()) {
                var m = new ManifestData();
                foreach (var pair in item.AsDictionary()) {
                    var key = pair.Key.AsString();
                    var value = pair.Value;
                    if (string.Equals("url", key)) {
                        m.url = value.AsString();
                    }
                    else if (string.Equals("hash", key)) {
                        m.hash = value.AsString();
                    }
                    else if (string.Equals("version", key)) {
                        m.version = value.AsString();
                    }
                    else if (string.Equals("key", key)) {
                        m.encryption_key = value.AsString();
                    }
                    else if (string.Equals("serial", key)) {
                        m.serial = value.AsInt32();
                    }
                    else if (string.Equals("drama_id", key)) {
                        m.drama_id = value.AsInt32();
                    }
                }
                datalist.Add(m);
            }
            return datalist;
        }
    }
}
#pragma warning restore 1591
