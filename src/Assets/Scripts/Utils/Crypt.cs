using System;
using System.Security.Cryptography;
using System.Text;

namespace QuavoTo
{
    /// <summary>
    /// Encryption of files kept on the device (the downloaded manifest).
    /// AES-256-CBC with PKCS7 padding. The 32-byte key is SHA-256 of the UTF-8 text masterKey + "\n" + key.
    /// Each encryption draws a random 16-byte IV and writes it before the cipher text: output = IV || cipher.
    /// An empty key means no encryption (the data is returned as given), as DownloadManager stores files
    /// without an encryption key unencrypted.
    /// </summary>
    public static class Crypt
    {
        public enum CRYPT_TYPE
        {
            AES_256,
        }

        public const string MasterKey = "QuavoTo/GzDrama/7549";

        const int IV_SIZE = 16;

        public static byte[] EncryptAES(byte[] data, string masterKey, string key, CRYPT_TYPE type)
        {
            if (string.IsNullOrEmpty(key))
            {
                return data;
            }
            using (var aes = Create(masterKey, key, type))
            {
                var iv = RandomNumberGenerator.GetBytes(IV_SIZE);
                var cipher = aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
                var result = new byte[IV_SIZE + cipher.Length];
                Buffer.BlockCopy(iv, 0, result, 0, IV_SIZE);
                Buffer.BlockCopy(cipher, 0, result, IV_SIZE, cipher.Length);
                return result;
            }
        }

        // Throws CryptographicException when the data was not encrypted with these keys.
        public static byte[] DecryptAES(byte[] data, string masterKey, string key, CRYPT_TYPE type)
        {
            if (string.IsNullOrEmpty(key))
            {
                return data;
            }
            if (data == null || data.Length < IV_SIZE * 2)
            {
                throw new CryptographicException("encrypted data too short");
            }
            using (var aes = Create(masterKey, key, type))
            {
                var iv = new byte[IV_SIZE];
                Buffer.BlockCopy(data, 0, iv, 0, IV_SIZE);
                return aes.DecryptCbc(new ReadOnlySpan<byte>(data, IV_SIZE, data.Length - IV_SIZE), iv, PaddingMode.PKCS7);
            }
        }

        static Aes Create(string masterKey, string key, CRYPT_TYPE type)
        {
            if (type != CRYPT_TYPE.AES_256)
            {
                throw new NotSupportedException(type.ToString());
            }
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(masterKey + "\n" + key));
            return aes;
        }
    }
}
