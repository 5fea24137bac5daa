/*
 * Checks that a string has the form of a lowercase hex SHA-256 digest and computes that digest for
 * a file in the same lowercase form, so ComputeAsync results pass IsValidSha256.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace TelnoRen.Model.Tasks.Contents
{
	/// <summary>
	/// SHA-256 helpers for content download integrity verification.
	/// </summary>
	internal static partial class Sha256FileVerifier
	{
		[GeneratedRegex("^[0-9a-f]{64}$")]
		private static partial Regex Sha256FormatRegex();

		/// <summary>
		/// The regex accepts lowercase hex only, so an uppercase digest fails.
		/// </summary>
		public static bool IsValidSha256(string? hash)
		{
			return !string.IsNullOrEmpty(hash)
				&& hash.Length == 64
				&& Sha256FormatRegex().IsMatch(hash);
		}

		public static async Task<string> ComputeAsync(string filePath, CancellationToken cancellationToken = default)
		{
			await using var stream = new FileStream(
				filePath,
				FileMode.Open,
				FileAccess.Read,
				FileShare.Read,
				bufferSize: 81920,
				useAsync: true);

			var hash = await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false);

			// ToHexString produces uppercase, so the result is lowered to match the regex format.
			return Convert.ToHexString(hash).ToLowerInvariant();
		}
	}
}
