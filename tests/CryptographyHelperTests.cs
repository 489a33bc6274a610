using DuoManager.Helpers;
using System;
using Xunit;

namespace DuoManager.Tests
{
    public class CryptographyHelperTests
    {
        [Fact]
        public void DecryptsOnlyWithTheSameEntropy()
        {
            string encrypted = CryptographyHelper.EncryptString("pässword", "Password");

            Assert.NotEqual("pässword", encrypted);
            Assert.Equal("pässword", CryptographyHelper.DecryptString(encrypted, "Password"));
            Assert.ThrowsAny<Exception>(() => CryptographyHelper.DecryptString(encrypted, "Other"));
            Assert.ThrowsAny<Exception>(() => CryptographyHelper.DecryptString(null, "Password"));
        }
    }
}
