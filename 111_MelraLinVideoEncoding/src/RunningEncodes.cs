using System.Collections.Concurrent;
using System.Globalization;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Encoding;

/// <summary>
/// Tracks the encodes that are running at a given moment. This records how long each one has been cancelled for,
/// and reports the ones that are still there after the hang grace time.
/// </summary>
public sealed class RunningEncodes
{
    /// <summary>
    /// A cancelled encode that has not returned after this long is logged as hung.
    /// </summary>
    internal static readonly TimeSpan DefaultHangGrace = TimeSpan.FromSeconds(30);

    /// <summary>
    /// The process wide encode tracker.
    /// </summary>
    public static RunningEncodes Default { get; } = new(TimeProvider.System, DefaultHangGrace);

    private readonly TimeProvider _clock;
    private readonly TimeSpan _hangGrace;
    private readonly ConcurrentDictionary<long, Entry> _entries = new();
    private long _nextId;

    internal RunningEncodes(TimeProvider clock, TimeSpan hangGrace)
    {
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        if (hangGrace <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(hangGrace), hangGrace, "The hang grace time must be positive.");
        }
        _hangGrace = hangGrace;
    }

    public int Count => _entries.Count;

    /// <summary>
    /// One phrase per running encode, oldest first. "none" when nothing is running. At most
    /// <paramref name="max"/> encodes are described, the rest are only counted.
    /// </summary>
    public string Describe(int max = 6)
    {
        // The snapshot is a copy, so encodes that begin or end while it is described do not change
        // the count or the order.
        List<Entry> snapshot = _entries.Values
            .OrderBy(e => e.StartTimestamp)
            .ToList();
        if (snapshot.Count == 0)
        {
            return "none";
        }

        IEnumerable<string> described = snapshot.Take(max).Select(Describe);
        string listed = string.Join("; ", described);
        // With max 6 and 9 running encodes, six are listed and the text ends with "; and 3 more".
        return snapshot.Count > max
            ? $"{listed}; and {snapshot.Count - max} more"
            : listed;
    }

    /// <summary>
    /// Registers an encode and returns its handle. Disposing the handle removes it and cancels the hang timer.
    /// </summary>
    /// <param name="codec">The encoder name, for the log only.</param>
    /// <param name="cancellationToken">The encode's cancellation token, watched to start the hang timer.</param>
    public IDisposable Begin(string codec, CancellationToken cancellationToken)
    {
        // Ids come from Interlocked.Increment, so they are unique and start at 1 even when encodes
        // begin on several threads at once.
        Entry entry = new(this, Interlocked.Increment(ref _nextId), codec, Environment.CurrentManagedThreadId, _clock.GetTimestamp());
        _entries[entry.Id] = entry;
        // The entry is added before the token is watched, so a token that is already cancelled
        // finds the entry when the callback runs at once.
        entry.WatchForCancel(cancellationToken);
        return entry;
    }

    private string Describe(Entry entry)
    {
        var since = $"encode #{entry.Id} ({entry.Codec}) for {_clock.GetElapsedTime(entry.StartTimestamp).TotalSeconds.ToString("0", CultureInfo.InvariantCulture)} s on thread {entry.ThreadId}";
        return entry.CancelledTimestamp is { } cancelled
            ? $"{since}, cancelled {_clock.GetElapsedTime(cancelled).TotalSeconds.ToString("0", CultureInfo.InvariantCulture)} s ago"
            : since;
    }

    private void ReportHang(Entry entry)
    {
        // The timer can fire after the encode has ended, so an entry that is no longer tracked is
        // skipped, and the exchange lets only the first call log.
        if (!_entries.ContainsKey(entry.Id) || Interlocked.Exchange(ref entry.HangReported, 1) != 0)
        {
            return;
        }
        Log.Video.Error("An encode was cancelled " +
            $"{_hangGrace.TotalSeconds.ToString("0", CultureInfo.InvariantCulture)} s ago and has not returned: {Describe(entry)}. " +
            $"It keeps its encoder thread until it returns. Encodes holding a thread now: {Count}.");
    }

    private sealed class Entry : IDisposable
    {
        private RunningEncodes? _owner;
        private readonly System.Threading.Lock _syncRoot = new();
        private CancellationTokenRegistration _registration;
        private ITimer? _hangTimer;
        private bool _ended;

        public Entry(RunningEncodes owner, long id, string codec, int threadId, long startTimestamp)
        {
            _owner = owner;
            Id = id;
            Codec = codec;
            ThreadId = threadId;
            StartTimestamp = startTimestamp;
        }

        public long Id { get; }
        public string Codec { get; }
        public int ThreadId { get; }
        public long StartTimestamp { get; }
        public long? CancelledTimestamp { get; private set; }

        /// <summary>Marks the entry once <see cref="ReportHang"/> has logged it, so it is logged at most once.</summary>
        public int HangReported;

        public void WatchForCancel(CancellationToken cancellationToken)
        {
            // Register runs outside the lock because it can call OnCancelled straight away on a
            // cancelled token, and OnCancelled takes the same lock.
            CancellationTokenRegistration registration = cancellationToken.Register(OnCancelled);
            lock (_syncRoot)
            {
                if (!_ended)
                {
                    _registration = registration;
                    return;
                }
            }
            // Dispose already ran, so this registration would never be disposed if it were not
            // dropped here.
            registration.Dispose();
        }

        private void OnCancelled()
        {
            lock (_syncRoot)
            {
                // Only the first cancellation after start sets the timestamp and one timer.
                // Nothing starts after the entry has ended.
                if (_ended || _hangTimer != null)
                {
                    return;
                }
                CancelledTimestamp = _owner!._clock.GetTimestamp();
                _hangTimer = _owner._clock.CreateTimer(_ =>
                {
                    _owner.ReportHang(this);
                }, null, _owner._hangGrace, Timeout.InfiniteTimeSpan);
            }
        }

        public void Dispose()
        {
            // Removal comes first, so a timer that fires during the rest of Dispose sees the entry
            // gone and does not log.
            _owner!._entries.TryRemove(Id, out _);

            CancellationTokenRegistration registration;
            ITimer? timer;
            lock (_syncRoot)
            {
                // A second Dispose returns here, so the registration and timer are disposed once.
                if (_ended)
                {
                    return;
                }
                _ended = true;
                registration = _registration;
                timer = _hangTimer;
            }

            // Both are disposed outside the lock, because disposing a registration waits for a
            // running OnCancelled callback, and that callback needs the lock.
            registration.Dispose();
            timer?.Dispose();
        }
    }
}
