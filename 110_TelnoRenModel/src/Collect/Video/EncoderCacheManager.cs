/*
 * Persists, in a JSON file in the application cache directory, whether each video encoder profile
 * was found usable, keyed by profile name, encoder codec name, software version and driver
 * version. Every public operation reads the whole file, changes it in memory and writes it back
 * while holding one static semaphore, so instances in the same process never interleave file
 * access. Entries older than seven days count as missing on lookup and are pruned when the cache
 * is updated. Errors are logged at debug level and never thrown, and a failed read acts like an
 * empty cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.Video;

public class EncoderCacheManager : IEncoderCacheManager
{
    private const string CacheFileName = "encoder_availability_cache.json";
    private const int CacheExpiryDays = 7;
    /// <summary>
    /// Static, so all instances share one lock around the single cache file.
    /// </summary>
    private static readonly SemaphoreSlim SemaphoreSlim = new(initialCount: 1, maxCount: 1);
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    /// <summary>
    /// The path is resolved on first use, so the constructor does not query the cache directory.
    /// </summary>
    private readonly Lazy<string> _cachePath;
    private readonly string _softwareVersion;

    public EncoderCacheManager(IApplicationPaths applicationPaths)
    {
        var paths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _cachePath = new Lazy<string>(() => Path.Combine(paths.CacheDir.FullName, CacheFileName));

        // Captured once; entries written under another software version never match a lookup.
        _softwareVersion = GetSoftwareVersion();
    }

    private static string GetSoftwareVersion()
    {
        return ProductInformation.Version.ToString();
    }

    public bool TryGetAvailability(IVideoEncoderProfile profile, string driverVersion, out bool isAvailable)
    {
        // Stays false whenever the method returns false.
        isAvailable = false;

        try
        {
            SemaphoreSlim.Wait();

            var cache = ReadCacheFile();
            var entry = cache?.Entries.Find(e =>
                e.ProfileName == profile.ProfileName &&
                e.EncoderName == profile.EncoderOptions.VideoAvCodecName &&
                e.SoftwareVersion == _softwareVersion &&
                e.DriverVersion == (driverVersion ?? string.Empty));

            // A missing or expired entry returns false, meaning unknown, which differs from a
            // cached entry saying the encoder is unavailable.
            if (entry == null || entry.IsExpired())
            {
                return false;
            }

            isAvailable = entry.IsAvailable;
            return true;
        }
        catch (Exception e)
        {
            Log.Video.Debug(e, "Error reading encoder availability cache.");
            return false;
        }
        finally
        {
            SemaphoreSlim.Release();
        }
    }

    public void UpdateCache(IVideoEncoderProfile profile, string driverVersion, bool isAvailable)
    {
        try
        {
            SemaphoreSlim.Wait();

            var cache = ReadCacheFile() ?? new CacheFile();

            // Keeps at most one entry per profile and encoder: an older result for the pair is
            // replaced even when it was stored under another software or driver version.
            cache.Entries.RemoveAll(e =>
                e.ProfileName == profile.ProfileName &&
                e.EncoderName == profile.EncoderOptions.VideoAvCodecName);

            cache.Entries.Add(new CacheEntry(
                profile.ProfileName,
                profile.EncoderOptions.VideoAvCodecName,
                isAvailable,
                DateTime.UtcNow,
                _softwareVersion,
                driverVersion ?? string.Empty));

            // Pruning here keeps stale entries from piling up in the file; the entry just added is
            // never expired.
            cache.Entries.RemoveAll(e => e.IsExpired());

            WriteCacheFile(cache);
        }
        catch (Exception e)
        {
            Log.Video.Debug(e, "Error updating encoder availability cache.");
        }
        finally
        {
            SemaphoreSlim.Release();
        }
    }

    public void ClearAvailable()
    {
        try
        {
            SemaphoreSlim.Wait();

            var cache = ReadCacheFile();
            // Only entries that marked an encoder as available are removed, so known failures stay
            // cached; the file is rewritten only when at least one entry was removed.
            if (cache == null || cache.Entries.RemoveAll(e => e.IsAvailable) == 0)
            {
                return;
            }

            WriteCacheFile(cache);
        }
        catch (Exception e)
        {
            Log.Video.Debug(e, "Error clearing available entries of the encoder availability cache.");
        }
        finally
        {
            SemaphoreSlim.Release();
        }
    }

    private CacheFile ReadCacheFile()
    {
        var path = _cachePath.Value;
        if (!File.Exists(path))
        {
            // A missing file and unreadable or invalid JSON both yield an empty cache, so callers
            // get a usable object here.
            return new CacheFile();
        }

        try
        {
            return JsonSerializer.Deserialize<CacheFile>(File.ReadAllText(path)) ?? new CacheFile();
        }
        catch (Exception e)
        {
            Log.Video.Debug(e, "Error deserializing encoder availability cache file.");
            return new CacheFile();
        }
    }

    private void WriteCacheFile(CacheFile cacheFile)
    {
        var path = _cachePath.Value;

        try
        {
            // Creates the cache directory if needed; a path with no directory part throws and is
            // logged below.
            Directory.CreateDirectory(Path.GetDirectoryName(path)
                                      ?? throw new InvalidOperationException("Invalid directory path")
                                          .AddData(nameof(path), path));
            string jsonContent = JsonSerializer.Serialize(cacheFile, JsonOptions);
            // Overwrites the whole file with the current entries.
            File.WriteAllText(path, jsonContent);
        }
        catch (Exception e)
        {
            Log.Video.Debug(e, "Error serializing encoder availability cache file.");
        }
    }

    /// <summary>
    /// System.Text.Json builds instances through this public constructor, matching its parameter
    /// names to the JSON property names.
    /// </summary>
    private sealed class CacheEntry
    {
        public CacheEntry(string profileName,
            string encoderName,
            bool isAvailable,
            DateTime timestamp,
            string softwareVersion,
            string driverVersion)
        {
            ProfileName = profileName;
            EncoderName = encoderName;
            IsAvailable = isAvailable;
            Timestamp = timestamp;
            SoftwareVersion = softwareVersion;
            DriverVersion = driverVersion;
        }

        public string ProfileName { get; }

        public string EncoderName { get; }

        public bool IsAvailable { get; }

        public DateTime Timestamp { get; }

        public string SoftwareVersion { get; }

        public string DriverVersion { get; }

        /// <summary>
        /// Expired means strictly more than seven days old: an entry written 7.5 days ago is
        /// expired, one written 6.9 days ago is not.
        /// </summary>
        public bool IsExpired() => (DateTime.UtcNow - Timestamp).TotalDays > CacheExpiryDays;
    }

    private sealed class CacheFile
    {
        public List<CacheEntry> Entries { get; set; } = new();
    }
}
