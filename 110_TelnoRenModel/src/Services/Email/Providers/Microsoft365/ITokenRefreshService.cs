namespace TelnoRen.Model.Services.Email.Providers.Microsoft365;

/// <summary>
/// Service for refreshing Microsoft 365 access tokens.
/// </summary>
public interface ITokenRefreshService
{
    /// <summary>
    /// Refreshes the access token for the M365 email provider.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if refresh succeeded, false otherwise.</returns>
    Task<bool> RefreshTokenAsync(CancellationToken cancellationToken = default);
}
