using MotionCatalyst.Logging;

namespace MelraLin.Collect.AxioForce.Wrappers.ClockSync;

/// <summary>
///     Warns about plates whose NTP clock sync has gone stale. Pure bookkeeping: it is fed values the
///     caller has already read, and never talks to the SDK itself.
/// </summary>
public sealed class ClockSyncFreshnessMonitor
{
    private readonly TimeSpan _staleAfter;
    private readonly TimeSpan _repeatEvery;
    private readonly Dictionary<string, Warned> _warned = new(StringComparer.Ordinal);

    public ClockSyncFreshnessMonitor(TimeSpan staleAfter, TimeSpan repeatEvery)
    {
        if (staleAfter <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(staleAfter), staleAfter, "Must be positive.");
        }

        if (repeatEvery <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(repeatEvery), repeatEvery, "Must be positive.");
        }

        _staleAfter = staleAfter;
        _repeatEvery = repeatEvery;
    }

    /// <summary>
    ///     Checks one plate and returns <see langword="true" /> if its sync is stale, so the caller can
    ///     warn its users.
    /// </summary>
    public bool Check(string deviceName, TimeSpan? sinceLastAcceptedSync, long? lastAcceptedSyncId = null)
    {
        // A null age (no sync known) or an age below the threshold counts as fresh and clears any
        // earlier warning.
        if (sinceLastAcceptedSync is not { } age || age < _staleAfter)
        {
            if (_warned.Remove(deviceName))
            {
                Log.Collect.Info($"NTP clock sync for '{deviceName}' is current again.");
            }

            return false;
        }

        // A fresh-then-stale-again plate must warn again, even when the repeat interval has not
        // elapsed: otherwise the second drift episode would go unreported for that full interval.
        if (_warned.TryGetValue(deviceName, out var previous)
            && (age < previous.Age || (previous.SyncId is { } firstSyncId
                                       && lastAcceptedSyncId is { } currentSyncId
                                       && currentSyncId != firstSyncId)))
        {
            _warned.Remove(deviceName);
            Log.Collect.Info(
                $"NTP clock sync for '{deviceName}' accepted a sync since its last stale warning.");
        }

        // Repeats are spaced by sync age, not wall time. Example: stale after 60 s and repeat
        // every 30 s warns at ages 60, 90 and 120 s.
        if (!_warned.TryGetValue(deviceName, out previous) || age - previous.Age >= _repeatEvery)
        {
            _warned[deviceName] = new Warned(age, lastAcceptedSyncId);
            Log.Collect.Warn(
                $"NTP clock sync for '{deviceName}' was last accepted {age.TotalSeconds:F0} s ago. " +
                "Its timestamps drift against the video at the plate's clock rate until a re-sync is accepted.");
        }

        return true;
    }

    /// <summary>Forgets plates that are no longer running, so a replugged device can warn again.</summary>
    public void Retain(IReadOnlyCollection<string> runningDevices)
    {
        if (_warned.Count == 0)
        {
            return;
        }

        // The keys are copied into a list because entries cannot be removed while enumerating the
        // dictionary.
        var running = new HashSet<string>(runningDevices, StringComparer.Ordinal);
        foreach (var name in new List<string>(_warned.Keys))
        {
            if (!running.Contains(name))
            {
                _warned.Remove(name);
            }
        }
    }

    private readonly record struct Warned(TimeSpan Age, long? SyncId);
}
