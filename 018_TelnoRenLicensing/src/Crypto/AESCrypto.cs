using System;
using System.Security.Cryptography;
using System.Text;

namespace TelnoRen.Utilities.Crypto;

/// <summary>
/// AES encryption of short strings with a key derived from a shared secret. The result is Base64
/// (salt, IV and cipher text together), so it never holds ':' and can be stored as plain text.
/// </summary>
public static class AESCrypto
{
	private const int SaltSize = 16;
	private const int KeySize = 32;
	private const int Iterations = 100_000;

	public static string EncryptStringAES(string plainText, string sharedSecret)
	{
		ArgumentNullException.ThrowIfNull(plainText);
		ArgumentException.ThrowIfNullOrEmpty(sharedSecret);

		byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
		using var aes = Aes.Create();
		aes.Key = DeriveKey(sharedSecret, salt);
		aes.GenerateIV();

		byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);

		var result = new byte[salt.Length + aes.IV.Length + cipher.Length];
		salt.CopyTo(result, 0);
		aes.IV.CopyTo(result, salt.Length);
		cipher.CopyTo(result, salt.Length + aes.IV.Length);
		return Convert.ToBase64String(result);
	}

	public static string DecryptStringAES(string cipherText, string sharedSecret)
	{
		ArgumentException.ThrowIfNullOrEmpty(cipherText);
		ArgumentException.ThrowIfNullOrEmpty(sharedSecret);

		byte[] data = Convert.FromBase64String(cipherText);
		using var aes = Aes.Create();
		int ivSize = aes.BlockSize / 8;
		if (data.Length <= SaltSize + ivSize)
			throw new CryptographicException("Encrypted value is too short.");

		aes.Key = DeriveKey(sharedSecret, data.AsSpan(0, SaltSize).ToArray());
		byte[] iv = data.AsSpan(SaltSize, ivSize).ToArray();
		byte[] plain = aes.DecryptCbc(data.AsSpan(SaltSize + ivSize), iv);
		return Encoding.UTF8.GetString(plain);
	}

	private static byte[] DeriveKey(string sharedSecret, byte[] salt)
	{
		return Rfc2898DeriveBytes.Pbkdf2(sharedSecret, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
	}
}
