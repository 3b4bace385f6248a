/*
 * Builds one SimpleDramaMasterData from a MessagePack map by copying the drama_id, title, comment,
 * new_flg and package_name entries into their properties. Key names must match exactly. Other keys
 * are skipped, absent ones leave 0 or null, and map order does not matter.
 */
using System;
using UnityEngine;
using MsgPack;

#pragma warning disable 1591
namespace QuavoTo {
    public class SimpleDramaMasterData {
        public int DramaId { get; set; }
        public string title { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Kept as the raw integer read from "new_flg", not converted to a bool.
        /// </summary>
        public int NewFlg { get; set; }
        public string PackageName { get; set; }

        public static SimpleDramaMasterData Unpack(MessagePackObject obj) {
            var sdata = new SimpleDramaMasterData();
            foreach (var pair in obj.AsDictionary()) {
                var key = pair.Key.AsString();
                var value = pair.Value;
                if (string.Equals("drama_id", key)) {
                    sdata.DramaId = value.AsInt32();
                }
                else if (string.Equals("title", key)) {
                    sdata.title = value.AsString();
                }
                else if (string.Equals("comment", key)) {
                    sdata.comment = value.AsString();
                }
                else if (string.Equals("new_flg", key)) {
                    sdata.NewFlg = value.AsInt32();
                }
                else if (string.Equals("package_name", key)) {
                    sdata.PackageName = value.AsString();
                }
            }
            return sdata;
        }
    }
}
#pragma warning restore 1591
