/*
 * Checks that string and credential encryption round-trip through the matching decrypt calls and
 * that empty input is refused. Also checks that the command-line-safe credential form avoids '+'
 * while still decrypting through the ordinary path.
 */
using System;
using WELVAVEX.Common.Utilities.Helpers;
using Xunit;

namespace Helpers.Tests
{
    public class EncryptionHelperTests
    {
        [Fact]
        public void StringRoundTripsWithANewIvEachTime()
        {
            string first = EncryptionHelper.EncryptString("secret text");
            string second = EncryptionHelper.EncryptString("secret text");

            // The same plain text must give a different cipher text each time, yet both must
            // decrypt.
            Assert.NotEqual(first, second);
            Assert.Equal("secret text", EncryptionHelper.DecryptString(first));
            Assert.Equal("secret text", EncryptionHelper.DecryptString(second));
        }

        [Fact]
        public void EmptyInputThrows()
        {
            Assert.Throws<ArgumentNullException>(() => EncryptionHelper.EncryptString(""));
            Assert.Throws<ArgumentNullException>(() => EncryptionHelper.DecryptString(null));
        }

        [Fact]
        public void CredentialsKeepAColonInThePassword()
        {
            // A password holding several colons must come back whole, with the user name
            // unchanged.
            var credentials = EncryptionHelper.DecryptCredentials(EncryptionHelper.EncryptCredentials("user", "pa:ss:word"));

            Assert.Equal("user", credentials.UserName);
            Assert.Equal("pa:ss:word", credentials.Password);
        }

        [Theory]
        [InlineData("bob", "pw")]
        [InlineData("a.rather.long.user.name@example.org", "and a password of some length: 1234567890")]
        public void CmdSafeCredentialsHoldNoPlus(string username, string password)
        {
            // The cmd-safe output is decrypted with the same DecryptCredentials as the plain form,
            // so the two forms must share one format.
            string cipherText = EncryptionHelper.EncryptCredentialsCmdSafe(username, password);
            var credentials = EncryptionHelper.DecryptCredentials(cipherText);

            Assert.DoesNotContain("+", cipherText);
            Assert.Equal(username, credentials.UserName);
            Assert.Equal(password, credentials.Password);
        }

        [Fact]
        public void CmdUnsafeCharactersLeaveOutThePadding()
        {
            Assert.True("ab+c".ContainsCmdUnsafeCharacters());
            // An '=' inside the text counts, but trailing padding is trimmed first, and '/' is not
            // checked at all.
            Assert.True("ab=c==".ContainsCmdUnsafeCharacters());
            Assert.False("abc/d==".ContainsCmdUnsafeCharacters());
        }
    }
}
