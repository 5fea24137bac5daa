/*
 * Encrypts and decrypts strings with Triple DES in CBC mode with PKCS7 padding, passing the
 * results as Base64 text. Both methods build the key the same way, so Decrypt needs the same key
 * string and useHashing flag that Encrypt was given. Encrypt puts the 8-byte IV in front of the
 * cipher text, and Decrypt splits it off again.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace TelnoRen.Utilities.Crypto
{
    public static class TripleDes
    {
        public static string Encrypt(string toEncrypt, string key, bool useHashing)
        {
            byte[] keyArray;
            var toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            if (useHashing)
            {
                var hashmd5 = new MD5CryptoServiceProvider();
                // MD5 gives 16 bytes, which Triple DES accepts as a key.
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            else
                keyArray = Encoding.UTF8.GetBytes(key);

            var tdes = new TripleDESCryptoServiceProvider
                {
                    Key = keyArray,
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };

            var cTransform = tdes.CreateEncryptor();
            // The random IV of this call goes in front of the cipher text, where Decrypt reads it.
            byte[] resultArray = [.. tdes.IV, .. cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length)];
            
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        public static string Decrypt(string toDecrypt, string key, bool useHashing)
        {
            byte[] keyArray;
            var toEncryptArray = Convert.FromBase64String(toDecrypt);

            if (useHashing)
            {
                var hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            else
                keyArray = Encoding.UTF8.GetBytes(key);

            var tdes = new TripleDESCryptoServiceProvider
                {
                    Key = keyArray,
                    IV = toEncryptArray[..8],
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };

            var cTransform = tdes.CreateDecryptor();
            // Only the bytes after the IV are decrypted.
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 8, toEncryptArray.Length - 8);

            return Encoding.UTF8.GetString(resultArray);
        }
    }
}
