/*
 * Records one drama play state and moves it between MessagePack maps and a versioned binary
 * stream. The constructor calls Clear, so every instance starts from new-game values. Unpack reads
 * maps, while Write and Read form a matched pair that must list the fields in the same order. Read
 * uses the stored version to skip fields added later. The optional history log of text IDs travels
 * as a count followed by that many ints.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// ドラマのプレイ状態を記録するためのデータ構造です。
    /// </summary>
    [Serializable]
    public class UserSaveData
        : IBinaryIOItem
    {
        public UserSaveData(string path)
        {
            this.path = path;
            Clear();
        }

        /// <summary>
        /// このデータを新規ゲーム用に初期化します。
        /// </summary>
        public void Clear()
        {
            // Strings become empty rather than null because BinaryWriter.Write(string) throws on
            // null, which would break Write.
            LastPlayedAt = "";
            DramaId = 0;
            Point = 0;
            EpisodeId = 0;
            ChapterId = 0;
            StoryId = 0;
            LanguageId = 0;
            CommandId = 0;
            Serial = 1;
            Version = "";
            IsDirty = false;
            // Write calls Data.ToJson() unconditionally, so Data must not be null.
            Data = new Expressions();
            SaveSlot = 0;
        }

        public string Path {
            get { return path; }
            set { path = value; }
        }
        public string path { get; set; }

        public int Serial { get; set; }
        public string Version { get; set; }
        public int DramaId { get; set; }
        public int EpisodeId { get; set; }
        public int StoryId { get; set; }
        public int LanguageId { get; set; }
        public int ChapterId { get; set; }
        public int CommandId { get; set; }
        public int SaveSlot { get; set; }
        public int Point { get; set; }
        /// <summary>
        /// True when ChapterId equals Point; after Clear both are 0, so a fresh save already
        /// reports true.
        /// </summary>
        public bool IsReachChapterEnd { get { return (ChapterId == Point); } }
        public string LastPlayedAt { get; set; }
        public bool IsDirty { get; set; }
        public Expressions Data { get; set; }
        // 履歴ログ利用時のみ使う
        public List<int> HistoryTextIDs { get; set; }
        // 履歴ログ記録を有効にします
        public void EnableHistoryLog()
        {
            // Allocates the list only once; calling this again keeps any IDs already recorded.
            if(HistoryTextIDs == null)
            {
                HistoryTextIDs = new List<int>();
            }
        }
        /// <summary>
        /// MessagePackObjectからUserSaveDataに変更します。
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static UserSaveData Unpack(MessagePackObject obj)
        {
            // The result has an empty path and Clear's defaults. Keys missing from the map leave
            // Serial at 1 and the rest at 0 or empty, and HistoryTextIDs is never set here.
            var result = new UserSaveData("");
            foreach (var d in obj.AsDictionary())
            {
                string key = d.Key.AsString();
                MessagePackObject value = d.Value;

                if (string.Equals("drama_id", key))
                {
                    result.DramaId = value.AsInt32();
                }
                else if (string.Equals("episode_id", key))
                {
                    result.EpisodeId = value.AsInt32();
                }
                else if (string.Equals("story_id", key))
                {
                    result.StoryId = value.AsInt32();
                }
                else if (string.Equals("language_id", key))
                {
                    result.LanguageId = value.AsInt32();
                }
                else if (string.Equals("chapter_id", key))
                {
                    result.ChapterId = value.AsInt32();
                }
                else if (string.Equals("command_id", key))
                {
                    result.CommandId = value.AsInt32();
                }
                else if (string.Equals("save_slot", key))
                {
                    result.SaveSlot = value.AsInt32();
                }
                else if (string.Equals("point", key))
                {
                    result.Point = value.AsInt32();
                }
                else if (string.Equals("last_played_at", key))
                {
                    result.LastPlayedAt = value.AsString();
                }
                else if (string.Equals("serial", key))
                {
                    result.Serial = value.AsInt32();
                }
                else if (string.Equals("version", key))
                {
                    result.Version = value.AsString();
                }
                else if (string.Equals("data", key))
                {
                    // data holds a JSON string, which is parsed into the existing Expressions
                    // rather than replacing it.
                    result.Data.FromJson(value.AsString());
                }
            }
            return result;
        }

        /// <summary>
        /// Read rejects any stream whose first int32 differs from this value.
        /// </summary>
        private static readonly int MagicID = FileIOManager.ToMagicID('G', 'z', 'S', 'a'); // GzSave
        /// <summary>
        /// Write always stamps V. Read accepts older versions and gates each later field on the
        /// stored number, so new fields go at the end with a matching version check.
        /// </summary>
        private const int V = 5; // ver.5はHistoryTextIDsの追加

        // セーブデータをstreamに出力
        public void Write(BinaryWriter writer)
        {
            // Every field is written in a fixed order that Read repeats; changing only one side
            // shifts all later values.
            writer.Write(MagicID);
            writer.Write(V);
            writer.Write(DramaId);
            writer.Write(EpisodeId);
            writer.Write(StoryId);
            writer.Write(LanguageId);
            writer.Write(ChapterId);
            writer.Write(CommandId);
            writer.Write(SaveSlot);
            writer.Write(Point);
            writer.Write(LastPlayedAt);
            writer.Write(Serial);
            writer.Write(IsDirty);
            writer.Write(Version);
            writer.Write(Data.ToJson());
            // A null list is written as count 0, so a null list and an empty list produce the same
            // bytes.
            if(HistoryTextIDs != null)
            {
                writer.Write(HistoryTextIDs.Count);
                for(int i=0;i<HistoryTextIDs.Count;++i)
                {
                    writer.Write(HistoryTextIDs[i]);
                }
            }
            else
            {
                writer.Write(0);
            }
        }

        // streamからゲームデータを読み込む
        public void Read(BinaryReader reader)
        {
            var id = reader.ReadInt32();
            // This throws after the id has been consumed, so the stream is left past its first
            // four bytes.
            if (id != MagicID) { throw new Exception("read file id error"); }

            var version = reader.ReadInt32();
            DramaId = reader.ReadInt32();
            EpisodeId = reader.ReadInt32();
            StoryId = reader.ReadInt32();
            LanguageId = reader.ReadInt32();
            ChapterId = reader.ReadInt32();
            CommandId = reader.ReadInt32();
            SaveSlot = reader.ReadInt32();
            Point = reader.ReadInt32();
            LastPlayedAt = reader.ReadString();
            Serial = reader.ReadInt32();
            IsDirty = reader.ReadBoolean();
            Version = reader.ReadString();
            // Streams before version 4 have no Data string, so Data keeps whatever it already
            // held, such as the empty Expressions from Clear.
            if (version >= 4)
            {
                Data.FromJson(reader.ReadString());
            }
            // ver.5で追加
            if(version >= 5)
            {
                int historyCount = reader.ReadInt32();
                // A count of 0 sets the list to null, so an enabled but empty log comes back
                // disabled: writing an empty list stores count 0, and Read then gives null.
                if(historyCount > 0)
                {
                    if(HistoryTextIDs != null)
                    {
                        HistoryTextIDs.Clear();
                    }
                    else
                    {
                        HistoryTextIDs = new List<int>();
                    }
                    for(int i=0;i<historyCount;++i)
                    {
                        int textId = reader.ReadInt32();
                        HistoryTextIDs.Add(textId);
                    }
                }
                else
                {
                    HistoryTextIDs = null;
                }
            }

            // Novelトライアル機能の撤廃
            // Expressionsからトライアル設定を削除
            if (Data.Variables.ContainsKey("trial"))
            {
                Data.Variables.Remove("trial");
            }
        }
    }
}
