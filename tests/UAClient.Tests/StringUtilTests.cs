/*
 * Checks that StringUtil.Encrypt returns text that differs from its input and decrypts back to it.
 * Decrypt must throw on text that Encrypt did not make. It must also read data sealed with AES-GCM
 * under a key hashed with SHA-256 from a fixed string.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using TS.Common;
using Xunit;

namespace UAClient.Tests
{
    public class StringUtilTests
    {
        [Fact]
        public void Encrypt_RoundTripsAndDecryptRefusesPlainText()
        {
            var secret = StringUtil.Encrypt("trader@example.com");
            Assert.NotEqual("trader@example.com", secret);
            Assert.Equal("trader@example.com", StringUtil.Decrypt(secret));

            Assert.ThrowsAny<Exception>(() => StringUtil.Decrypt("trader@example.com"));
            Assert.ThrowsAny<Exception>(() => StringUtil.Decrypt("abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGH"));
        }

        [Fact]
        public void Decrypt_StillReadsALoginThatEarlierBuildsKeptUnderTheirFixedKey()
        {
            byte[] plain = Encoding.UTF8.GetBytes("trader@example.com");
            // The buffer holds 12 bytes of nonce, then a 16-byte tag, then the ciphertext, the
            // layout that Decrypt is expected to read.
            byte[] data = new byte[12 + 16 + plain.Length];
            using (var aes = new AesGcm(SHA256.HashData(Encoding.UTF8.GetBytes("UAClient.TS.Common.StringUtil")), 16))
            {
                aes.Encrypt(data.AsSpan(0, 12), plain, data.AsSpan(28), data.AsSpan(12, 16));
            }

            Assert.Equal("trader@example.com", StringUtil.Decrypt(Convert.ToBase64String(data)));
        }
    }
}
