using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TS.Common
{
    /// <summary>
    /// Encrypts text kept on this machine (remembered login, symbol cache) with AES-GCM, under a random key
    /// made on first use and kept in the user's local application data.
    /// Decrypt throws on text that Encrypt did not make.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Encrypted layout before Base64: a 12-byte nonce, then a 16-byte tag, then ciphertext as
        /// long as the UTF-8 text. A 5-byte text becomes 33 bytes.
        /// </summary>
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private static readonly byte[] Key = LoadKey();
        // earlier builds kept text under this fixed key; it is only read, and the next save uses Key
        private static readonly byte[] OldKey = SHA256.HashData(Encoding.UTF8.GetBytes("UAClient.TS.Common.StringUtil"));

        /// <summary>
        /// The key file gets 32 random bytes (AES-256) only when it is missing. Later runs read
        /// that file back, so deleting it makes every stored text unreadable under Key.
        /// </summary>
        private static byte[] LoadKey()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unusualactivity", "key");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
            }
            return File.ReadAllBytes(path);
        }

        public static string Encrypt(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            byte[] data = new byte[NonceSize + TagSize + plain.Length];
            Span<byte> nonce = data.AsSpan(0, NonceSize);
            // Each call fills a fresh random nonce, so the same text encrypts to a different
            // string every time.
            RandomNumberGenerator.Fill(nonce);
            using (var aes = new AesGcm(Key, TagSize))
            {
                aes.Encrypt(nonce, plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
            }
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string text)
        {
            // Text that is not Base64 throws FormatException here, not CryptographicException.
            byte[] data = Convert.FromBase64String(text);
            // Fewer than 28 bytes cannot hold a nonce and a tag.
            if (data.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("The text was not encrypted by StringUtil.");
            }
            byte[] plain = new byte[data.Length - NonceSize - TagSize];
            // The current key is tried first. Only a tag mismatch falls back to OldKey, and if
            // OldKey also fails, that exception reaches the caller.
            try
            {
                Decrypt(Key, data, plain);
            }
            catch (AuthenticationTagMismatchException)
            {
                Decrypt(OldKey, data, plain);
            }
            return Encoding.UTF8.GetString(plain);
        }

        private static void Decrypt(byte[] key, byte[] data, byte[] plain)
        {
            using (var aes = new AesGcm(key, TagSize))
            {
                aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
            }
        }
    }
}
