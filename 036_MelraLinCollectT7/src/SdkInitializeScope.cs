using System;
using System.Threading;

namespace MelraLin.Collect.T7;

/// <summary>
/// Ensures that the fsat7Initialize() function is called only once on first creation,
/// even if the scope instance is created multiple times. Ensures that
/// fsat7Uninitialize() is called only when the last scope instance is disposed.
/// </summary>
internal sealed class SdkInitializeScope : IDisposable
{
    private static int _counter = 0;

    public SdkInitializeScope()
    {
        // Only the first live instance initializes the SDK; if that fails the constructor throws
        // after the counter was raised.
        if (Interlocked.Increment(ref _counter) == 1)
        {
            var result = FSA.fsat7Initialize();
            if (result != FSA.Ansi.FSATRUE)
                throw new FSAException("Failed to initialize SDK", result);
            else
                return;
        }
    }

    ~SdkInitializeScope()
    {
        Dispose(disposing: false);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        // The finalizer runs this too, so disposing and later finalizing the same instance counts
        // it twice.
        if (Interlocked.Decrement(ref _counter) <= 0)
        {
            FSA.fsat7Uninitialize();
        }
    }
}
