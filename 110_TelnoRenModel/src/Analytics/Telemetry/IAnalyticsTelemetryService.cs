namespace TelnoRen.Model.Analytics.Telemetry;

/// <summary>
/// Main orchestration service for analytics telemetry collection and transmission.
/// Coordinates queue, SAS token management, and HTTP transmission.
/// </summary>
public interface IAnalyticsTelemetryService : IDisposable
{
    /// <summary>
    /// Starts the telemetry service and flushes any queued events from previous sessions.
    /// </summary>
    void Start();

    /// <summary>
    /// Sends an analytics event for session completion.
    /// </summary>
    /// <param name="data">Session completion event data</param>
    Task SendSessionCompletedAsync(SessionCompletedData data);

    /// <summary>
    /// Sends an analytics event for feature usage.
    /// </summary>
    /// <param name="data">Feature usage event data</param>
    Task SendFeatureUsedAsync(FeatureUsedData data);

    /// <summary>
    /// Sends an analytics event for user login.
    /// </summary>
    /// <param name="data">Login event data</param>
    Task SendLoginAsync(LoginData data);

    /// <summary>
    /// Called when user consent is revoked. Clears the queue and stops transmission.
    /// </summary>
    void OnConsentRevoked();
}
