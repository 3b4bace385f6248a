/*
 * Holds a saved drama choice (a drama id, a nickname, a version string and a dirty flag) and moves
 * it in two ways. Unpack fills a new instance from a MessagePack map, while Write and Read store
 * and restore it in a fixed binary layout framed by a four-character magic id and a format number.
 * Read must consume fields in exactly the order Write emits them. Clear resets the data fields but
 * keeps Path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.Unity;
using MsgPack;
using UnityEngine;

namespace QuavoTo
{
    [Serializable]
    public class UserDramaSaveData : IBinaryIOItem
    {
        /// <summary>
        /// Written first and checked first by Read, so a file of another type fails at once instead
        /// of being misread.
        /// </summary>
        static readonly int MagicID = FileIOManager.ToMagicID('G', 'z', 'S', 'a');
        const int V = 1;
        public UserDramaSaveData(string path)
        {
            Path = path;
            Clear();
        }

        public void Clear()
        {
            NickName = "";
            DramaId = 0;
            IsDirty = false;
            Version = "";
        }

        public string Path
        { get; set; }

        public int DramaId { get; set; }

        public string NickName { get; set; }
        
        public bool IsDirty { get; set; }

        public string Version
        { get; set; }

        public static UserDramaSaveData Unpack(
            MessagePackObject obj)
        {
            // Unpacked instances have an empty Path, and IsDirty stays false because the map
            // carries no such key.
            var answer = new UserDramaSaveData("");

            foreach(
                KeyValuePair<MessagePackObject, MessagePackObject>
                entry in obj.AsDictionary())
            {
                string key = entry.Key.AsString();
                MessagePackObject val = entry.Value;

                if (string.Equals("drama_id", key))
                {
                    answer.DramaId = val.AsInt32();
                }

                else if (string.Equals("nickname", key))
                {
                    answer.NickName = val.AsString();
                }

                else if (string.Equals("version", key))
                {
                    answer.Version = val.AsString();
                }
            }
            return answer;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(MagicID);
            writer.Write(V);
            
            writer.Write(DramaId);
            writer.Write(NickName);
            writer.Write(IsDirty);
            writer.Write(Version);
        }
        public void Read(BinaryReader reader)
        {
            int magicID = reader.ReadInt32();
            if (magicID != MagicID)
                throw new System.Exception("read file id error");
            
            int v = reader.ReadInt32();
            // Only format 1 is accepted; any other number throws before any field is read.
            if (v != V)
                throw new System.Exception("unkown version");
            
            // Fields come back in the same order Write emits them, and strings use BinaryWriter's
            // length-prefixed encoding.
            DramaId = reader.ReadInt32();
            NickName = reader.ReadString();
            IsDirty = reader.ReadBoolean();
            Version = reader.ReadString();
            
        }
    }
}
