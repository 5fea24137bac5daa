using MotionCatalyst.Logging;

namespace MelraLin.App;

/// <summary>
/// Keeps a damaged analytics event cache from stopping the analytics registration at start-up: a
/// cache file that cannot be read, or is larger than the given limit, is taken as damaged and the
/// cache is emptied. The unsent events in it are lost; the analytics start again with an empty cache.
/// </summary>
internal static class AnalyticsQueueRecovery
{
    /// <returns>True when the cache was emptied.</returns>
    public static bool ResetFirebaseCacheIfUnreadable(string cachePath, long maxFileSize)
    {
        ArgumentException.ThrowIfNullOrEmpty(cachePath);

        var cacheDir = new DirectoryInfo(cachePath);
        if (!cacheDir.Exists)
            return false;

        FileInfo? damaged = null;
        string reason = null;
        try
        {
            foreach (var file in cacheDir.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                if (file.Length > maxFileSize)
                {
                    (damaged, reason) = (file, $"larger than {maxFileSize} bytes ({file.Length})");
                    break;
                }

                try
                {
                    // Reading every byte proves the file can be opened and read to its end.
                    using var stream = file.OpenRead();
                    stream.CopyTo(Stream.Null);
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    (damaged, reason) = (file, e.Message);
                    break;
                }
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // The folder itself cannot be listed: the cache is unreadable as a whole.
            reason = e.Message;
        }

        if (reason == null)
            return false;

        Log.App.Warn($"Analytics cache [{damaged?.FullName ?? cacheDir.FullName}] is unreadable ({reason}); resetting the cache at [{cacheDir.FullName}].");
        try
        {
            cacheDir.Delete(recursive: true);
            cacheDir.Create();
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Log.App.Warn(e, $"Could not reset the analytics cache at [{cacheDir.FullName}].");
            return false;
        }
    }
}
