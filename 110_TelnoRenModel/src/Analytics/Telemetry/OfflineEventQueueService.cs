/*
 * The events live in memory in _events, and every method that reads or changes them holds _gate.
 * Each Enqueue or successful TryDequeue restarts one shared timer, so a burst of changes ends in a
 * single write of the whole queue. Flush, Clear and Dispose write at once instead. The constructor
 * reloads any file left by an earlier run before the queue is used. TryPeek leaves the event in
 * place, so a caller can remove it with TryDequeue only once it has been handled.
 */
#nullable enable

using System.Text.Json;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analytics.Telemetry;

/// <summary>
/// Keeps the analytics events that are not sent yet in a JSON file under the offline-queue folder,
/// so they survive a restart. Changes are written two seconds after the last one (Flush writes at
/// once); a file that cannot be read is dropped and the queue starts empty.
/// </summary>
public sealed class OfflineEventQueueService : IOfflineEventQueueService
{
    private static readonly TimeSpan WriteDelay = TimeSpan.FromSeconds(2);

    private readonly object _gate = new();
    private readonly Queue<AnalyticsEvent> _events = new();
    private readonly string _file;
    private readonly Timer _writeTimer;
    private bool _isDisposed;

    public OfflineEventQueueService(IApplicationPaths applicationPaths)
    {
        ArgumentNullException.ThrowIfNull(applicationPaths);
        _file = Path.Combine(AnalyticsQueuePaths.OfflineQueue(applicationPaths), "events.json");
        // The timer starts stopped. Its callback runs Flush on a pool thread, and Flush takes
        // _gate, so a timed write never overlaps a queue change.
        _writeTimer = new Timer(_ => Flush(), null, Timeout.Infinite, Timeout.Infinite);
        Load();
    }

    public int Count
    {
        get { lock (_gate) return _events.Count; }
    }

    public void Enqueue(AnalyticsEvent analyticsEvent)
    {
        ArgumentNullException.ThrowIfNull(analyticsEvent);
        lock (_gate)
        {
            _events.Enqueue(analyticsEvent);
            ScheduleWrite();
        }
    }

    public bool TryDequeue(out AnalyticsEvent analyticsEvent)
    {
        lock (_gate)
        {
            if (!_events.TryDequeue(out analyticsEvent!))
                return false;
            ScheduleWrite();
            return true;
        }
    }

    public bool TryPeek(out AnalyticsEvent analyticsEvent)
    {
        lock (_gate) return _events.TryPeek(out analyticsEvent!);
    }

    public void Flush()
    {
        lock (_gate)
        {
            // Stopping the timer first keeps a pending delayed write from repeating what this call
            // writes anyway.
            _writeTimer.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
                // An empty queue deletes the file rather than writing an empty array, so Load on
                // the next start finds nothing to read.
                if (_events.Count == 0)
                {
                    if (File.Exists(_file)) File.Delete(_file);
                    return;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
                // Replaced whole, so a crash mid-write leaves the previous queue readable.
                DurableFileWrite.WriteAllText(_file, JsonSerializer.Serialize(_events.ToArray()));
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                Log.Model.Warn(e, $"Could not write the analytics offline queue [{_file}]");
            }
        }
    }

    public void Clear()
    {
        lock (_gate)
        {
            _events.Clear();
            // Flush runs while this lock is held; the lock is a Monitor, which is reentrant, so
            // the nested lock in Flush does not block.
            Flush();
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            // _isDisposed is set under _gate, and ScheduleWrite only runs under _gate, so no later
            // change can restart the timer.
            if (_isDisposed) return;
            _isDisposed = true;
            Flush();
        }
        _writeTimer.Dispose();
    }

    private void ScheduleWrite()
    {
        if (!_isDisposed)
            _writeTimer.Change(WriteDelay, Timeout.InfiniteTimeSpan);
    }

    private void Load()
    {
        if (!File.Exists(_file))
            return;

        try
        {
            var stored = JsonSerializer.Deserialize<AnalyticsEvent[]>(File.ReadAllText(_file));
            // A file whose JSON is null gives an empty queue, not an error.
            foreach (var analyticsEvent in stored ?? [])
                _events.Enqueue(analyticsEvent);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            Log.Model.Warn(e, $"The analytics offline queue [{_file}] is unreadable; starting with an empty queue");
            // Removing the unreadable file keeps the next start from failing on it again; if
            // deleting fails, that is ignored and the constructor still finishes with an empty
            // queue.
            try { File.Delete(_file); }
            catch (Exception deleteError) when (deleteError is IOException or UnauthorizedAccessException) { }
        }
    }
}
