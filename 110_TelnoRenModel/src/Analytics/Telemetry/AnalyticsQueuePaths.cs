/*
 * Builds the offline queue and cache directory paths under the application's analytics directory;
 * it only combines paths and creates nothing on disk.
 */
namespace TelnoRen.Model.Analytics.Telemetry;

using TelnoRen.Installation.Info;

public static class AnalyticsQueuePaths
{
    public static string OfflineQueue(IApplicationPaths applicationPaths) =>
        Path.Combine(applicationPaths.AnalyticsDir.FullName, "offline-queue");

    public static string FirebaseCache(IApplicationPaths applicationPaths) =>
        Path.Combine(applicationPaths.AnalyticsDir.FullName, "firebase");
}
