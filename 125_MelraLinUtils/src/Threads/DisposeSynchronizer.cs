/*
 * Tracks pending operations by Guid, each backed by an unset ManualResetEventSlim that is stored
 * as a key in _signals together with its id and description. Add registers one and returns its id,
 * RegisterCompleted sets the matching event, and Wait blocks event by event within one overall
 * timeout. Wait appends descriptions of operations still unfinished to a shared log that
 * GetErrorDescriptions returns. _syncObject guards the dictionary and the log in Add,
 * RegisterCompleted and Wait.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace MelraLin.Utils.Threads;

[SuppressMessage("Design", "CA1034:Nested types should not be visible")]
public class DisposeSynchronizer : IDisposable
{
    /// <summary>
    /// Used by Wait when the caller passes no timeout.
    /// </summary>
    private static readonly TimeSpan DefaultWaitTime = TimeSpan.FromMilliseconds(100);
    private readonly StringBuilder _errorDescriptions = new();
    private readonly Dictionary<ManualResetEventSlim, Tuple<Guid, string>> _signals = new();
    private readonly object _syncObject = new();
    private bool _isDisposed;

    public void Add(out Guid id, string description)
    {
        lock (_syncObject)
        {
            id = Guid.NewGuid();
            _signals.Add(new ManualResetEventSlim(false), new Tuple<Guid, string>(id, description));
        }
    }

    public string GetErrorDescriptions() => _errorDescriptions.ToString();

    public void RegisterCompleted(Guid id)
    {
        lock (_syncObject)
        {
            // The dictionary is keyed by event, not id, so finding an id takes a scan of all
            // entries.
            var signals = _signals.Where(s => s.Value.Item1 == id).ToArray();
            if (signals.Any())
            {
                if (signals.Count() > 1)
                {
                    throw new ArgumentException(
                        $"There should be only one disposable instance with one and the same ID, but there are {signals.Count()} instances with the ID '{id}'"
                    );
                }

                signals.First().Key.Set();
            }
            else
            {
                throw new KeyNotFoundException(
                    $"The id '{id}' was not found in this instance of DisposeSynchronizer. Check that correct ID is being used"
                );
            }
        }
    }

    public bool Wait(TimeSpan? timeout = null)
    {
        timeout ??= DefaultWaitTime;
        // The lock is held only while the signals are copied and the error descriptions written,
        // so Add and RegisterCompleted from other threads are not blocked during the wait.
        Dictionary<ManualResetEventSlim, Tuple<Guid, string>> signals;
        lock (_syncObject)
        {
            signals = new Dictionary<ManualResetEventSlim, Tuple<Guid, string>>(_signals);
        }

        // Returns true at once when the snapshot holds no entries.
        if (!signals.Keys.Select(r => !r.IsSet).Any())
        {
            return true;
        }

        // ts is the part of the overall budget that is left, and it shrinks after each event that
        // completes in time.
        var ts = timeout.Value;
        var tsStart = DateTimeOffset.UtcNow;

        foreach (var signal in signals)
        {
            // Example: with 100 ms, a first event set after 30 ms leaves about 70 ms for the next.
            if (!signal.Key.Wait(ts))
            {
                lock (_syncObject)
                {
                    // The timed-out event's description is logged first, then each other unset
                    // event. The id comparison keeps the timed-out one from appearing twice.
                    _errorDescriptions.AppendLine(signal.Value.Item2);
                    foreach (var k in signals.Where(signalInstance =>
                        !signalInstance.Key.IsSet
                        && signalInstance.Value.Item1 != signal.Value.Item1
                    ))
                    {
                        _errorDescriptions.AppendLine(k.Value.Item2);
                    }
                }

                return false;
            }
            else
            {
                ts = (timeout - (DateTimeOffset.UtcNow - tsStart)).Value;
                // The budget ran out although this event finished, so the unset events are logged
                // with an overall-timeout line.
                if (ts < TimeSpan.Zero)
                {
                    lock (_syncObject)
                    {
                        foreach (var k in signals.Where(signalInstance => !signalInstance.Key.IsSet))
                        {
                            _errorDescriptions.AppendLine(k.Value.Item2);
                        }

                        var stringBuilder = _errorDescriptions;
                        stringBuilder.AppendLine(
                            $"Overall timeout of {timeout?.TotalMilliseconds} ms kicked in while waiting for {signals.Count} disposable objects to complete execution"
                        );
                    }
                    return false;
                }
            }
        }

        // Every event in the snapshot was set in time. Events added after the snapshot are not
        // waited on.
        return true;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            foreach (var signalPair in _signals)
            {
                signalPair.Key.Dispose();
            }
        }
        finally
        {
            // Set in finally, so later Dispose calls return early even if an event's Dispose
            // threw.
            _isDisposed = true;
        }
    }
}
