/*
 * Holds one language's translation table and moves it to and from a binary stream. Write emits a
 * format number, the Version string, LanguageId and the entry count, then each entry through
 * WriteBuffer with that entry's own Write. Read must consume the same sequence in the same order
 * and rebuilds the table keyed by I18nKey. Entries arrive from the server through
 * I18nMasterData.Unpack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MsgPack;

#pragma warning disable 1591
namespace QuavoTo {
    [Serializable]
    public class I18nMaster {
        const int V = 1;
        public string Version { get; set; }
        public int LanguageId { get; set; }
        Dictionary<string, I18nMasterData> i18nDict { get; set; }
        public Dictionary<string, I18nMasterData> I18nDict {
            // The table is created on first access, so Write and Read never see a null dictionary.
            get { return i18nDict ?? (i18nDict = new Dictionary<string, I18nMasterData>()); }
            set { i18nDict = value; }
        }

        internal void Write(BinaryWriter writer) {
            writer.Write(V);
            writer.Write(Version);
            writer.Write(LanguageId);
            writer.Write(I18nDict.Count);
            foreach (var model in I18nDict) {
                writer.WriteBuffer(model.Value.Write);
            }
        }

        internal void Read(BinaryReader reader) {
            var version = reader.ReadInt32();
            // A stream with a different format number is left unread, and the object keeps its
            // current values without raising an error.
            if (version != V) {
                return;
            }
            Version = reader.ReadString();
            LanguageId = reader.ReadInt32();
            if (version <= 1) {
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++) {
                    var model = new I18nMasterData();
                    reader.ReadBuffer(model.Read);
                    // Entries are added to whatever the table already holds; a key that is already
                    // present makes Dictionary.Add throw.
                    I18nDict.Add(model.I18nKey, model);
                }
            }
        }
    }

    [Serializable]
    public class I18nMasterData {
        public string I18nKey;
        public string I18nValue;

        const int Version = 1;

        public static I18nMasterData Unpack(MessagePackObject obj) {
            var data = new I18nMasterData();
            // Element 0 is the key and element 1 the value, and both are trimmed of surrounding
            // whitespace.
            var list = obj.AsList();
            var i = 0;
            data.I18nKey = list[i].AsString().Trim();
            i++;
            data.I18nValue = list[i].AsString().Trim();
            return data;
        }

        internal void Write(BinaryWriter writer) {
            writer.Write(Version);
            writer.Write(I18nKey);
            writer.Write(I18nValue);
        }

        internal void Read(BinaryReader reader) {
            var version = reader.ReadInt32();
            if (version != Version) {
                // Unlike the table-level check, a format mismatch on an entry throws.
                throw new Exception("unkown version");
            }
            I18nKey = reader.ReadString();
            I18nValue = reader.ReadString();
        }
    }
}
#pragma warning restore 1591
