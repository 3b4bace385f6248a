/*
 * Builds one LanguageMasterData from a MessagePack map by matching each key exactly against id,
 * title, version and iso and copying the value into its property. Other keys are ignored, and
 * absent ones leave 0 or null.
 */
using System;
using MsgPack;

#pragma warning disable 1591
namespace QuavoTo {
    public class LanguageMasterData {
        public string Title { get; set; }
        public int LanguageId { get; set; }
        public string Version { get; set; }
        public string isoName { get; set; }

        public static LanguageMasterData Unpack(MessagePackObject obj) {
            var model = new LanguageMasterData();
            foreach (var pair in obj.AsDictionary()) {
                var key = pair.Key.AsString();
                // The wire key "id" fills LanguageId, and "iso" further down fills isoName.
                if (string.Equals(key, "id")) {
                    model.LanguageId = pair.Value.AsInt32();
                }
                else if (string.Equals(key, "title")) {
                    model.Title = pair.Value.AsString();
                }
                else if (string.Equals(key, "version")) {
                    model.Version = pair.Value.AsString();
                }
                else if (string.Equals(key, "iso")) {
                    model.isoName = pair.Value.AsString();
                }
            }
            return model;
        }
    }
}
#pragma warning restore 1591
