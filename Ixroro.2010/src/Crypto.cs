/*
 * Turns a string into Base64 ciphertext and back, using a key derived from a password and a fixed
 * salt. Encrypt and Decrypt each rebuild the same cipher from the password through GetAlgorithm,
 * so both sides agree without storing a key or IV. Both then pass their bytes through
 * InMemoryCrypt.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace Ixroro
{
    public static class Crypto
    {
        /// <summary>
        /// Salt for encryption, can be bytes or ASCII text
        /// </summary>
        static readonly byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        public static string Encrypt(string textToEncrypt, string encryptionPassword)
        {
            RijndaelManaged algorithm = GetAlgorithm(encryptionPassword);

            //encrypt
            byte[] encrypted;

            using (ICryptoTransform encryptor = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV))
            {
                // UTF-8 is needed here because Decrypt decodes with UTF-8.
                byte[] bytesToBeEncrypted = Encoding.UTF8.GetBytes(textToEncrypt);
                encrypted = InMemoryCrypt(bytesToBeEncrypted, encryptor);
            }

            // Base64 makes the binary ciphertext safe to store as text.
            return Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(string encryptedText, string encryptionPassword)
        {
            RijndaelManaged algorithm = GetAlgorithm(encryptionPassword);

            //decrypt
            byte[] decrypted;

            using (ICryptoTransform decryptor = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV))
            {
                byte[] bytesToBeDecrypted = Convert.FromBase64String(encryptedText);
                decrypted = InMemoryCrypt(bytesToBeDecrypted, decryptor);
            }

            return Encoding.UTF8.GetString(decrypted);
        }

        #region Helpers

        /// <summary>
        /// Writing through the CryptoStream runs the transform, and disposing the stream flushes
        /// the final padded block before ToArray reads the buffer.
        /// </summary>
        private static byte[] InMemoryCrypt(byte[] data, ICryptoTransform transform)
        {
            MemoryStream memory = new MemoryStream();
            using (Stream stream = new CryptoStream(memory, transform, CryptoStreamMode.Write))
            {
                stream.Write(data, 0, data.Length);
            }
            return memory.ToArray();
        }

        /// <summary>
        /// With RijndaelManaged's default 256-bit key and 128-bit block, the code takes 32 key
        /// bytes and then 16 IV bytes.
        /// </summary>
        private static RijndaelManaged GetAlgorithm(string encryptionPassword)
        {
            // Create an encryption key from the encryptionPassword and salt
            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(encryptionPassword, salt);
            // Declare the algorithm to use for encryption
            RijndaelManaged algorithm = new RijndaelManaged();
            // Set key and IV
            int bytesForKey = algorithm.KeySize/8;
            int bytesForIV = algorithm.BlockSize/8;
            algorithm.Key = key.GetBytes(bytesForKey);
            // Successive GetBytes calls go on along one derived stream, so the IV is the bytes
            // after the key, not a repeat of them.
            algorithm.IV = key.GetBytes(bytesForIV);
            return algorithm;
        }

        #endregion
    }
}
