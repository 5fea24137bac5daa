/*
 * Runs an analytics collect callback against the builder from firebaseAnalytics.Get(), catching
 * any exception and logging it as a warning with the given description. Every collect class here
 * sends its events through this method.
 */
using Firebase.Analytics.Dotnet.Sdk;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Analytics.Collect;

public static class FirebaseAnalyticsCollectExtensions
{
    public static async Task CollectSafeAsync(
        this IFirebaseAnalytics firebaseAnalytics,
        string description,
        Func<Builders.CollectRequestBuilder, Task> collect)
    {
        try
        {
            await collect(firebaseAnalytics.Get()).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // The exception is swallowed, so the returned task completes normally even when
            // collecting fails.
            Log.Model.Warn(e, $"Skipping {description} analytics collect");
        }
    }
}
