using System;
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
    }
}
