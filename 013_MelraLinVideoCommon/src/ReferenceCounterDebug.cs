/*
 * Reference counter that disposes its wrapped object when the count falls to zero and logs each
 * change along with the calling method. The #define enables the Conditional ShowDebugInfo calls in
 * this file only. Counter changes use Interlocked operations, and the value is swapped to null
 * before disposing, so disposal runs once.
 */
#define REF_DEBUG

using System.Diagnostics;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Common;

/// <summary>
/// Wraps an object with reference counting, logging every change of the counter.
/// </summary>
public sealed class ReferenceCounterDebug : ReferenceCounterBase
{
    private long _counter;
    private volatile IDisposable? _value;

    public ReferenceCounterDebug(IDisposable d, long initialValue = 1)
    {
        _value = d ?? throw new ArgumentNullException(nameof(d));

        _counter = initialValue;
        // Logs +1 whatever initialValue is.
        ShowDebugInfo(2, _counter, 1);
    }

    public override long Counter => _counter;

    public override long Release()
    {
        var referenceCounter = Interlocked.Decrement(ref _counter);
        ShowDebugInfo(2, referenceCounter, -1);

        if (referenceCounter == 0)
            Interlocked.Exchange(ref _value, null)?.Dispose();

        return referenceCounter;
    }

    public override long Use()
    {
        var referenceCounter = Interlocked.Increment(ref _counter);
        ShowDebugInfo(3, referenceCounter, 1);

        // A result of 1 means the count was already 0, so the object has been released.
        if (referenceCounter == 1)
            throw new ReferenceCounterDisposedException(nameof(ReferenceCounterDebug));

        return referenceCounter;
    }

    public override bool TryUse()
    {
        // A count of 0 is never raised, so other threads do not see a released value briefly at 1.
        var referenceCounter = Interlocked.Read(ref _counter);
        while (referenceCounter > 0)
        {
            var prior = Interlocked.CompareExchange(ref _counter, referenceCounter + 1, referenceCounter);
            if (prior == referenceCounter)
            {
                ShowDebugInfo(3, referenceCounter + 1, 1);
                return true;
            }
            referenceCounter = prior;
        }

        return false;
    }

    [Conditional("REF_DEBUG")]
    private void ShowDebugInfo(int stack, long counter, long added)
    {
        // Frame 0 is ShowDebugInfo itself, so stack+1 picks a caller further up. Use and TryUse
        // pass 3, one frame higher than Release and the constructor.
        var mi = new StackTrace().GetFrame(stack + 1)!.GetMethod()!;
        // The format prints +1 or -1. The release to zero still shows the type, since the log runs
        // before the swap; later logs print it empty.
        Log.General.Debug($"Ref {added:+#;-#;+0} ({counter}) of {_value?.GetType().Name}:{_value?.GetHashCode()}, from {mi.DeclaringType}.{mi.Name}");
    }
}
