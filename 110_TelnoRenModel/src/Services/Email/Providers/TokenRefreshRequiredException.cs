namespace TelnoRen.Model.Services.Email.Providers;

/// <summary>
/// Exception thrown when token refresh fails and user interaction is required
/// </summary>
public sealed class TokenRefreshRequiredException : Exception
{
    /// <summary>
    /// Uses a fixed message, so callers can detect this case by type alone without supplying text.
    /// </summary>
    public TokenRefreshRequiredException()
        : base("Token refresh failed - user interaction required")
    {
    }

    public TokenRefreshRequiredException(string message)
        : base(message)
    {
    }

    public TokenRefreshRequiredException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
