using System;
using System.Security.Cryptography;
using System.Text;

namespace TS.Common
{
    /// <summary>
    /// Encrypts text kept on this machine (remembered login, symbol cache) with AES-GCM.
    /// Decrypt throws on text that Encrypt did not make.
    /// </summary>
    public static class StringUtil
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("UAClient.TS.Common.StringUtil"));

        public static string Encrypt(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            byte[] data = new byte[NonceSize + TagSize + plain.Length];
            Span<byte> nonce = data.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using (var aes = new AesGcm(Key, TagSize))
            {
                aes.Encrypt(nonce, plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
            }
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            if (data.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("The text was not encrypted by StringUtil.");
            }
            byte[] plain = new byte[data.Length - NonceSize - TagSize];
            using (var aes = new AesGcm(Key, TagSize))
            {
                aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
            }
            return Encoding.UTF8.GetString(plain);
        }
    }
}
