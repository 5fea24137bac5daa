using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Persistence;

/// <summary>
/// Tracks the write transactions the unit of work has open, so the busy-timeout exception can say
/// which operation holds the write lock and for how long.
/// </summary>
/// <remarks>
/// SQLite allows one writer per database, across every open connection, so a write transaction run
/// outside the unit of work's SemaphoreSlim holds the same lock a second writer waits 30 seconds on.
/// The operation that failed meanwhile says only that it waited 30 seconds; this registry says what it
/// was waiting for, and whether another instance of the program is the cause.
/// </remarks>
internal static class OpenWriteRegistry
{
    /// <summary>
    /// Keyed by a process-wide increasing id so two writes opened by the same delegate are listed
    /// separately.
    /// </summary>
    private static readonly ConcurrentDictionary<long, OpenWrite> OpenWrites = new();

    private static long _lastId;

    private static string? _journalMode;

    public static Registration Prepare(Delegate work, TimeProvider timeProvider)
    {
        return new Registration(work, timeProvider);
    }

    /// <summary>
    /// Records, and warns on a change of, the journal mode a new connection came up in. WAL is the
    /// supported mode: under DELETE a read transaction blocks every writer for its whole duration,
    /// WAL lets the reader keep its snapshot while a writer commits.
    /// </summary>
    public static void RecordJournalMode(string? mode)
    {
        var current = mode ?? "unknown";
        // Exchanged atomically so concurrent connections each compare against the mode recorded
        // just before theirs.
        var previous = Interlocked.Exchange(ref _journalMode, current);

        // Warns once per change of mode, not on every new connection; in-memory databases cannot
        // use WAL and are not warned about.
        if (!current.Equals("wal", StringComparison.OrdinalIgnoreCase)
            && !current.Equals("memory", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(previous, current, StringComparison.OrdinalIgnoreCase))
        {
            Log.Model.Warn($"The database opened in journal mode {current}, not WAL. Readers now block commits, so a long read can keep writes waiting.");
        }
    }

    public static string DescribeHolders()
    {
        return DescribeWriters() + " Journal mode: " + (Volatile.Read(ref _journalMode) ?? "unknown") + ".";
    }

    private static string DescribeWriters()
    {
        var writes = OpenWrites.Values.ToArray();

        if (writes.Length == 0)
        {
            // With nothing registered, the lock holder is outside the unit of work, so the count
            // of other copies of the program is the best clue left.
            return "The unit of work does not hold the lock, as no write transaction opened through the unit of work is open in this process. "
                + "Another connection holds it: another copy of the application, a tool with the database open, or a connection this process opened itself. "
                + DescribeOtherInstances();
        }

        // Oldest first, so the likely holder of the lock leads the message.
        return "Write transactions open in this process: " + string.Join("; ", writes.OrderBy(write => write.StartedTimestamp).Select(Describe)) + ".";
    }

    private static string Describe(OpenWrite write)
    {
        var method = write.Work.Method;
        // Age is measured with the provider that stamped the start, so a fake time provider in
        // tests gives consistent numbers.
        var age = write.TimeProvider.GetElapsedTime(write.StartedTimestamp);

        return $"{method.DeclaringType?.FullName ?? "?"}.{method.Name}, opened on thread {write.ThreadId} {age.TotalSeconds.ToString("F1", CultureInfo.InvariantCulture)}s ago";
    }

    private static string DescribeOtherInstances()
    {
        try
        {
            using var current = Process.GetCurrentProcess();
            var processes = Process.GetProcessesByName(current.ProcessName);

            try
            {
                // The count excludes this process; zero points at a tool or a connection outside
                // the unit of work.
                var others = processes.Count(process => process.Id != current.Id);

                return $"Other processes named {current.ProcessName} running: {others}.";
            }
            finally
            {
                // Every Process returned holds a handle, so all are disposed even if counting
                // throws.
                foreach (var process in processes)
                    process.Dispose();
            }
        }
        catch (Exception exception)
        {
            // Listing processes can be denied; the description must still be returned, so the
            // error becomes part of the text.
            return "Could not list other processes: " + exception.Message;
        }
    }

    private sealed record OpenWrite(
        Delegate Work,
        int ThreadId,
        TimeProvider TimeProvider,
        long StartedTimestamp);

    public sealed class Registration : IDisposable
    {
        private Delegate _work;
        private TimeProvider _timeProvider;

        private readonly int _threadId;

        private long _id;

        public Registration(Delegate work, TimeProvider timeProvider)
        {
            _work = work;
            _timeProvider = timeProvider;
            // Captured at construction, so the thread reported is the one that prepared the write,
            // not necessarily the one that opened it.
            _threadId = Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Called by unit-of-work implementations once a write transaction is open, which is the only
        /// point a writer can be told to be holding the lock.
        /// </summary>
        public void Held()
        {
            var id = Interlocked.Increment(ref _lastId);

            OpenWrites[id] = new OpenWrite(_work, _threadId, _timeProvider, _timeProvider.GetTimestamp());
            // Stays zero until Held is called, so disposing a registration whose transaction never
            // opened removes nothing.
            _id = id;
        }

        public void Dispose()
        {
            if (_id != 0)
                OpenWrites.TryRemove(_id, out _);
        }
    }
}
