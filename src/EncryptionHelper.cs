using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class EncryptionHelper
    {
        // this is a weak shared secret. It is used to prevent accidental viewing of the encrypted text of credentials on user's machines, e.g. plaintext in the registry
        // but it doesn't serve as strong cryptographic protection for encrypted text disseminated remotely.
        private const string SHARED_SECRET = "<SHARED_SECRET>";

        // this similarly is also not a strong cryptographic salt. We only use it for local encryption as a weak securing of plaintext on disk.
        private static byte[] _salt = Encoding.ASCII.GetBytes("<SALT>");

        /// <summary>
        /// Encrypts a string using AES encryption - intended as a local cypher for protecting data at rest like registry stored credentials
        /// </summary>
        /// <param name="plainText">The string to be encrypted</param>
        /// <returns></returns>
        public static string EncryptString(string plainText)
        {
            // An empty string throws too, not only null.
            if (string.IsNullOrEmpty(plainText)) throw new ArgumentNullException(nameof(plainText));

            string outStr = null;                       // Encrypted string to return
            Aes aesAlg = null;              // Aes object used to encrypt the data.

            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(SHARED_SECRET, _salt);

                // Create an Aes object
                // with the specified key and IV.
                using (aesAlg = Aes.Create("AesCryptoServiceProvider"))

                {
                    // A fresh Rfc2898DeriveBytes is created on each call, so GetBytes always
                    // yields the same key from the same secret and salt. Reusing one instance
                    // would return different bytes and break decryption.
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    // Create an encryptor to perform the stream transform.
                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                    // Create the streams used for encryption.
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        // prepend the IV
                        msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                        // Layout: a 4-byte IV length in machine byte order, then the IV, then the
                        // ciphertext. ReadByteArray reads it back in that order.
                        msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                        // The IV is random per call, so encrypting the same text twice gives
                        // different output.
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                //Write all data to the stream.
                                swEncrypt.Write(plainText);
                            }
                        }

                        // This must follow the CryptoStream dispose, which writes the final padded
                        // block; reading earlier would cut the ciphertext short.
                        var bytes = msEncrypt.ToArray();
                        outStr = Convert.ToBase64String(bytes);
                    }
                }
            }
            finally
            {
                if (aesAlg != null)
                {
                    // Clear zeroes the key material held by the Aes object.
                    aesAlg.Clear();
                }
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        /// <summary>
        /// From an AES encrypted string, return the unencrpyted string
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public static string DecryptString(string cipherText)
        {
            // Input that is not valid Base64 makes Convert.FromBase64String throw FormatException.
            if (string.IsNullOrEmpty(cipherText)) throw new ArgumentNullException(nameof(cipherText));

            Aes aesAlg = null;

            string plaintext = null;

            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(SHARED_SECRET, _salt);

                // Create the streams used for decryption.                
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    // Create a decrytor to perform the stream transform.
                    using (aesAlg = Aes.Create("AesCryptoServiceProvider"))
                    {
                        aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                        // Reading the IV prefix first leaves the stream positioned at the start of
                        // the ciphertext for the CryptoStream.
                        aesAlg.IV = ReadByteArray(msDecrypt);

                        ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                // Read the decrypted bytes from the decrypting stream
                                // and place them in a string.
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
            }
            finally
            {
                if (aesAlg != null)
                {
                    aesAlg.Clear();
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Encrypt credentials into a string for transmission
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string EncryptCredentials(string username, string password)
        {
            // Uses the same "username:password" layout that DecryptCredentials splits on.
            return EncryptString(username + ":" + password);
        }

        /// <summary>
        /// Encrypt credentials into a string for use as a command line value
        /// (Encryption contains + and = characters which make it unsafe on the command line - so re-encrypt if present)
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string EncryptCredentialsCmdSafe(string username, string password)
        {
            string plainTextCreds = username + ":" + password;
            string cipherText = EncryptString(plainTextCreds);

            // Each retry gets a new random IV and so a different ciphertext. The loop ends only
            // when a result passes the check.
            while (cipherText.ContainsCmdUnsafeCharacters())
            {
                Thread.Sleep(100);
                cipherText = EncryptString(plainTextCreds);
            }

            return cipherText;
        }

        /// <summary>
        /// Decrypt an encrypted blob of username and password credentials 
        /// </summary>
        /// <param name="encryptedCredentials"></param>
        /// <returns></returns>
        public static NetworkCredential DecryptCredentials(string encryptedCredentials)
        {
            string unencrypted = DecryptString(encryptedCredentials);
            // Splits at the first ':', so a password may contain ':' but a username may not.
            // "bob:pa:ss" gives "bob" and "pa:ss". With no ':', Substring throws
            // ArgumentOutOfRangeException.
            int splitAt = unencrypted.IndexOf(':');
            int total = unencrypted.Length;

            string username = unencrypted.Substring(0, splitAt);
            string password = unencrypted.Substring(splitAt + 1, total - splitAt - 1);

            return new NetworkCredential(username, password);
        }

        private static byte[] ReadByteArray(Stream s)
        {
            var rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new InvalidOperationException("Stream did not contain properly formatted byte array");
            }

            // The length comes from the stream's own prefix. A single Read is enough for a
            // MemoryStream, which returns every requested byte still available.
            var buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new InvalidOperationException("Did not read byte array properly");
            }

            return buffer;
        }
    }
}
