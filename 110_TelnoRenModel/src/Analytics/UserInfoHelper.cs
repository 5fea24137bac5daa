/*
 * Derives an analytics user id: the machine identifier when no online username is given, otherwise
 * a salted hash of the username.
 */
using System.Security.Cryptography;
using System.Text;
using TelnoRen.Licensing;

namespace TelnoRen.Model.Analytics;

public sealed class UserInfoHelper(IUniqueMachineIDService uniqueMachineIDService)
{
    public string GetCurrentUserId(string? onlineUsername)
    {
        // Null, empty and whitespace-only names fall back to the lowercased machine identifier.
        if (string.IsNullOrWhiteSpace(onlineUsername))
        {
            return uniqueMachineIDService.UniqueMachineIdentifier.ToLowerInvariant();
        }
        return GenerateUserIdHash(onlineUsername);
    }

    /// <summary>
    /// The name is lowercased before hashing, so ABC and abc map to the same id. The 32-byte
    /// SHA-256 digest becomes 64 lowercase hex characters after the "if." prefix.
    /// </summary>
    private static string GenerateUserIdHash(string userId)
    {
        const string salt = "melralin";
        var combined = userId.ToLowerInvariant() + salt;
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(combined));
        return "if." + Convert.ToHexStringLower(hash);
    }
}
