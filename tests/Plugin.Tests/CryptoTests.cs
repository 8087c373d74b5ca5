/*
 * Checks that Crypto round-trips a password: Encrypt returns something other than the text, and
 * Decrypt gives the text back. Input that is not Base64, or Base64 that Encrypt did not produce,
 * makes Decrypt throw.
 */
using System;
using System.Security.Cryptography;
using Xunit;

namespace Plugin.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void DecryptGivesBackWhatEncryptWasGiven()
        {
            string stored = Crypto.Encrypt("p@ss wörd");

            Assert.NotEqual("p@ss wörd", stored);
            Assert.Equal("p@ss wörd", Crypto.Decrypt(stored));
        }

        [Fact]
        public void DecryptThrowsForAValueThatEncryptDidNotMake()
        {
            // GarsazaModel resets the saved settings when reading them back throws.
            Assert.ThrowsAny<FormatException>(() => Crypto.Decrypt("not base64!"));
            // ThrowsAny also passes for exceptions derived from the named type.
            Assert.ThrowsAny<CryptographicException>(() => Crypto.Decrypt(Convert.ToBase64String(new byte[64])));
        }
    }
}
