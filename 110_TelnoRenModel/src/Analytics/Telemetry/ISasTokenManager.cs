namespace TelnoRen.Model.Analytics.Telemetry;

/// <summary>
/// Manages Azure SAS tokens for analytics blob uploads.
/// Handles token acquisition, caching, and refresh.
/// </summary>
public interface ISasTokenManager
{
    /// <summary>
    /// Gets a valid SAS token, refreshing if necessary.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Tuple containing SAS token, storage account URL, and success flag</returns>
    Task<(string SasToken, string StorageAccountUrl, bool Success)> GetTokenAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Invalidates the cached token, forcing a refresh on next request.
    /// </summary>
    void Invalidate();
}
