using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuavoTo
{
    /// <summary>
    /// Paths, folders and hashes of local files and downloads.
    /// </summary>
    public static class FileUtil
    {
        public static string CombinePath(params string[] paths)
        {
            return Path.Combine(paths);
        }

        // Deletes a file, or a folder with everything in it; nothing happens if neither exists.
        public static void Delete(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        // A file name for a key (the image cache names files by their URL): hex MD5 of its UTF-8 bytes.
        public static string GetHashString(string key)
        {
            return ToHex(GetHash(key));
        }

        // MD5 of the key's UTF-8 bytes (S3 SSE-C sends its Base64 as x-amz-server-side-encryption-customer-key-MD5).
        public static byte[] GetHash(string key)
        {
            return MD5.HashData(Encoding.UTF8.GetBytes(key ?? ""));
        }

        // Lower-case hex MD5 of the data, as the server sends it in x-amz-meta-customhash.
        public static string CalcMd5(byte[] data)
        {
            return ToHex(MD5.HashData(data ?? new byte[0]));
        }

        // Decodes text, dropping a UTF-8/UTF-16/UTF-32 byte order mark (UTF-8 without one).
        public static string GetTextWithoutBOM(byte[] data)
        {
            using (var reader = new StreamReader(new MemoryStream(data), new UTF8Encoding(false), true))
            {
                return reader.ReadToEnd();
            }
        }

        // Creates the folder that will hold the file at filePath.
        public static void CreateDirectoryIfNotExist(string filePath)
        {
            var directory = GetDirectoryPath(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public static string GetDirectoryPath(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        static string ToHex(byte[] bytes)
        {
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }
    }
}
