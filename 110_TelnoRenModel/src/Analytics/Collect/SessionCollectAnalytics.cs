/*
 * Counts takes per session and reports a "session" event with the capture count and elapsed
 * seconds once a take from a different session arrives, or when CollectCurrentSessionAsync is
 * called directly. Takes with no session are ignored. Both public methods return completed tasks
 * at once and do not wait for the collect.
 */
using System.Diagnostics.CodeAnalysis;
using Firebase.Analytics.Dotnet.Sdk;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Interfaces.Analytics.Collect;

namespace TelnoRen.Model.Analytics.Collect;

public sealed class SessionCollectAnalytics : ISessionCollectAnalytics
{
    private readonly IFirebaseAnalytics _firebaseAnalytics;

    public SessionCollectAnalytics([NotNull] IFirebaseAnalytics firebaseAnalytics)
    {
        _firebaseAnalytics = firebaseAnalytics;
    }

    /// <summary>
    /// Null until the first take with a session is counted.
    /// </summary>
    private int? _currentSessionId;
    private int _currentCaptureCount;
    /// <summary>
    /// Start of the period being timed; the first report measures from construction.
    /// </summary>
    private DateTime _currentDuration = DateTime.UtcNow;

    public Task CollectAsync(Take take)
    {
        if (take.Session == null)
        {
            return Task.CompletedTask;
        }

        // For takes in sessions 5, 5, 7, the third call reports a count of 2 for session 5, then
        // the count becomes 1 for session 7.
        if (_currentSessionId.HasValue && _currentSessionId.Value != take.Session.Id)
        {
            CollectCurrentSessionAsync();
        }
                
        _currentSessionId = take.Session.Id;
        _currentCaptureCount++;
        
        return Task.CompletedTask;
    }

    public Task CollectCurrentSessionAsync()
    {
        // Count and duration are copied to locals before the reset below, so the event callback
        // sends the finished session's values.
        var lastDuration = DateTime.UtcNow.Subtract(_currentDuration);
        var captureCount = _currentCaptureCount;
        // ReSharper disable once InvokeAsExtensionMethod
        FirebaseAnalyticsCollectExtensions.CollectSafeAsync(_firebaseAnalytics, "session", AsyncCall);
        Task AsyncCall([NotNull] Builders.CollectRequestBuilder analytics)
        {
            return analytics
                .AddEvent("session", (details) =>
                {
                    details.WithParam("session_capture_count", captureCount)
                        .WithParam("session_duration", lastDuration.TotalSeconds);
                })
                .CollectAsync();
        }

        // The reset happens after the collect starts; with count 0 here, the increment in
        // CollectAsync makes the new session start at 1.
        _currentDuration = DateTime.UtcNow;
        _currentCaptureCount = 0;
        return Task.CompletedTask;
    }
}
