using System;

namespace TelnoRen.Model.Services.Email.Providers.Microsoft365;

/// <summary>
/// Simple exception to signal that token refresh requires UI interaction
/// </summary>
public sealed class TokenRefreshRequiredException : Exception
{
    /// <summary>
    /// Signals that automatic refresh is exhausted and signing in needs the user; this form uses a
    /// default message.
    /// </summary>
    public TokenRefreshRequiredException() : base("Token refresh failed - user interaction required") { }

    public TokenRefreshRequiredException(string message) : base(message) { }

    public TokenRefreshRequiredException(string message, Exception innerException)
        : base(message, innerException) { }
}
