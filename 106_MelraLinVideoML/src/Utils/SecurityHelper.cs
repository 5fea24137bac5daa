/*
 * Encrypts byte arrays, and decrypts embedded resources or files, with AES in CBC mode using a
 * caller-supplied key and IV. Both decrypt entry points open a stream and hand it to
 * DecryptResourceFromStream. That method reads the stream through a decrypting CryptoStream into
 * memory and returns the whole plaintext at once.
 */
using System.Reflection;
using System.Security.Cryptography;
using MelraLin.Utils.Extensions;

namespace MelraLin.Video.ML.Utils
{
    public static class SecurityHelper
    {
        public static byte[] DecryptResourceFromEmbedded(string resourceName, byte[] decryptionKey, byte[] iv)
        {
            // A resource name not found in the executing assembly yields an ArgumentNullException,
            // with the name attached through AddData, before any decryption starts.
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName) ?? throw new ArgumentNullException("resourceStream", "Cannot load resource").AddData(resourceName, nameof(resourceName)))
            {
                return DecryptResourceFromStream(decryptionKey, iv, resourceStream);
            }
        }

        public static byte[] EncryptArray(byte[] data, byte[] key, byte[] iv)
        {
            using (Aes aesAlg = Aes.Create())
            {
                // Aes only accepts keys of 16, 24 or 32 bytes and a 16-byte IV; other lengths
                // throw from these setters.
                aesAlg.Key = key;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.IV = iv;

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(data, 0, data.Length);
                        // Flushing writes the final padded block; reading the buffer before this
                        // would miss the tail of the ciphertext.
                        csEncrypt.FlushFinalBlock();
                        return msEncrypt.ToArray();
                    }
                }
            }
        }

        private static byte[] DecryptResourceFromStream(byte[] decryptionKey, byte[] iv, Stream resourceStream)
        {
            using(Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = decryptionKey;
                aesAlg.IV = iv;
                aesAlg.Mode = CipherMode.CBC;

                using(var ms = new MemoryStream())
                using(var decryptor = aesAlg.CreateDecryptor())
                using(var cs = new CryptoStream(resourceStream, decryptor, CryptoStreamMode.Read))
                {
                    // The stream is read to its end and padding is removed at the last block, so
                    // ms holds exactly the plaintext bytes.
                    cs.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        public static byte[] DecryptResourceFromFile(string filePath, byte[] decryptionKey, byte[] iv)
        {
            using (var resourceStream = System.IO.File.OpenRead(filePath))
            {
                return DecryptResourceFromStream(decryptionKey, iv, resourceStream);
            }
        }
    }
}
