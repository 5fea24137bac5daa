namespace MelraLin.Collect.Video.Capture;

/// <summary>
/// Reports progress to the handler on the calling thread.
/// </summary>
internal sealed class SynchronousProgress<T> : IProgress<T>
{
    private readonly Action<T> _handler;

    public SynchronousProgress(Action<T> handler)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
    }

    public void Report(T value)
    {
        // The handler runs inline, unlike Progress<T>, so values arrive in order, and before
        // Report returns.
        _handler(value);
    }
}
