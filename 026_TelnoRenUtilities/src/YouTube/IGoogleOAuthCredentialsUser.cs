/*
 * Per-user Google OAuth token data; any of its fields may be absent, including the expiry time.
 */
using System;

namespace TelnoRen.Utilities.YouTube
{
    public interface IGoogleOAuthCredentialsUser
    {
        string? AccessToken { get; }
        string? RefreshToken { get; }
        DateTime? Expires { get; }
        string? Scope { get; }
    }
}
