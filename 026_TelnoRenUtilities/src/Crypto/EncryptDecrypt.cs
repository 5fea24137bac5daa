/*
 * Turns a string into Base64 AES ciphertext and back, keyed by a password. The public Encrypt and
 * Decrypt each feed the password and a fixed salt to PasswordDeriveBytes, take its first 32 bytes
 * as the key and the next 16 as the IV, and pass them to the private byte-array overloads. Those
 * overloads write the data through a CryptoStream into a MemoryStream. Text is encoded as UTF-16
 * (Encoding.Unicode) in both directions, so only the same password and encoding recover the
 * original string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Utilities.Crypto;

/// <summary>
/// Public Class EncryptDecrypt
/// </summary>
[Obsolete("Uses bad crypto, https://issues.example/browse/DESKTOP-8538")]
public static class EncryptDecrypt
{
    public static string Decrypt(string cipherText, string password)
    {
        var cipherBytes = Convert.FromBase64String(cipherText);

        var pdb = new PasswordDeriveBytes(password, "SALT_PLACEHOLDER"u8.ToArray());

        // Key is drawn before IV from one derivation, matching Encrypt; reversing the two GetBytes
        // calls would yield a different key and IV and the text would not come back.
        var decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));

        return Encoding.Unicode.GetString(decryptedData);
    }

    public static string Encrypt(string clearText, string password)
    {
        var clearBytes = Encoding.Unicode.GetBytes(clearText);

        using var pdb = new PasswordDeriveBytes(password, "SALT_PLACEHOLDER"u8.ToArray());
        return Convert.ToBase64String(Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)));
    }

    [SuppressMessage("ReSharper","AlphaAbstractingAssignmentConversion")]
    private static byte[] Decrypt(byte[] cipherData, byte[] key, byte[] iv)
    {
        using var ms = new MemoryStream();

        using (var alg = Aes.Create())
        {
            alg.Key = key;
            alg.IV = iv;

            using(var cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write))
            {
                cs.Write(cipherData, 0, cipherData.Length);
                // Closing the CryptoStream writes the final padded block into ms; ToArray still
                // works on the closed MemoryStream.
                cs.Close();
            }
        }
        return ms.ToArray();
    }

    [SuppressMessage("ReSharper","AlphaAbstractingAssignmentConversion")]
    private static byte[] Encrypt(byte[] clearData, byte[] key, byte[] iv)
    {
        using var ms = new MemoryStream();
        using (var alg = Aes.Create())
        {
            alg.Key = key;
            alg.IV = iv;

            using(var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cs.Write(clearData, 0, clearData.Length);
                cs.Close();
            }
            return ms.ToArray();
        }
    }
}
