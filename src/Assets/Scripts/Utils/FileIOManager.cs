using System;
using System.IO;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// A file that reads and writes itself through FileIOManager (save data).
    /// </summary>
    public interface IBinaryIOItem
    {
        string Path { get; set; }

        void Write(BinaryWriter writer);

        void Read(BinaryReader reader);
    }

    /// <summary>
    /// Local files of the game: paths under the device's data folders, binary reads and writes.
    /// Reads report false (never throw) when the file is missing or unreadable; writes create parent folders.
    /// </summary>
    public class FileIOManager : SingletonMonoBehaviour<FileIOManager>
    {
        public static string PersistentDataPath
        {
            get { return Application.persistentDataPath; }
        }

        public static string TemporaryCachePath
        {
            get { return Application.temporaryCachePath; }
        }

        // Four characters as a little-endian int: written with BinaryWriter they read "abcd" in the file.
        public static int ToMagicID(char a, char b, char c, char d)
        {
            return (byte)a | ((byte)b << 8) | ((byte)c << 16) | ((byte)d << 24);
        }

        public bool Exists(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public byte[] FileReadAllBytes(string path)
        {
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                Debug.LogWarning("FileIOManager: cannot read " + path + ": " + e.Message);
                return null;
            }
        }

        public bool Write(string path, byte[] data)
        {
            try
            {
                FileUtil.CreateDirectoryIfNotExist(path);
                File.WriteAllBytes(path, data ?? new byte[0]);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("FileIOManager: cannot write " + path + ": " + e.Message);
                return false;
            }
        }

        // The whole content is built in memory first, so a failing writer leaves the old file in place.
        public bool WriteBinary(string path, Action<BinaryWriter> write)
        {
            byte[] data;
            try
            {
                using (var memory = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(memory))
                    {
                        write(writer);
                    }
                    data = memory.ToArray();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("FileIOManager: cannot serialize " + path + ": " + e.Message);
                return false;
            }
            return Write(path, data);
        }

        public bool ReadBinary(string path, Action<BinaryReader> read)
        {
            if (!Exists(path))
            {
                return false;
            }
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    read(reader);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("FileIOManager: cannot read " + path + ": " + e.Message);
                return false;
            }
        }

        public bool WriteBinary(IBinaryIOItem item)
        {
            return WriteBinary(item.Path, item.Write);
        }

        public bool ReadBinary(IBinaryIOItem item)
        {
            return ReadBinary(item.Path, item.Read);
        }

        public void Delete(string path)
        {
            if (Exists(path))
            {
                File.Delete(path);
            }
        }
    }

    public static class BinaryIOExtensions
    {
        // A block prefixed with its length in bytes, so a reader can skip or contain it.
        public static void WriteBuffer(this BinaryWriter writer, Action<BinaryWriter> write)
        {
            using (var memory = new MemoryStream())
            {
                using (var inner = new BinaryWriter(memory))
                {
                    write(inner);
                }
                var bytes = memory.ToArray();
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }

        // Reads a block written by WriteBuffer; the callback sees only the block's bytes.
        public static void ReadBuffer(this BinaryReader reader, Action<BinaryReader> read)
        {
            var length = reader.ReadInt32();
            var bytes = reader.ReadBytes(length);
            if (bytes.Length != length)
            {
                throw new EndOfStreamException("buffer truncated");
            }
            using (var inner = new BinaryReader(new MemoryStream(bytes)))
            {
                read(inner);
            }
        }
    }
}
