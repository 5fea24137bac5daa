namespace MelraLin.Utils.Threads;

/// <summary>
/// Ties an Rx subscription to a <see cref="DisposeSynchronizer"/> entry, so a disposer can cancel the
/// token and then Wait until the chain has stopped.
/// </summary>
public static class DisposeSynchronizerObservableExtensions
{
    /// <summary>
    /// Subscribes until the token is cancelled. The id is marked completed once: when the sequence
    /// completes or fails, or when the token is cancelled, in that case after a value being handled
    /// has finished. No value is handled after that.
    /// </summary>
    public static void Subscribe<T>(this IObservable<T> source, Action<T> onNext, DisposeSynchronizer synchronizer, Guid id,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(onNext);
        ArgumentNullException.ThrowIfNull(synchronizer);

        var gate = new object();
        var done = false;

        void Complete()
        {
            lock (gate)
            {
                if (done) return;
                done = true;
            }
            synchronizer.RegisterCompleted(id);
        }

        source.Subscribe(
            new AnonymousObserver<T>(
                value =>
                {
                    lock (gate)
                    {
                        if (done) return;
                        onNext(value);
                    }
                },
                _ => Complete(),
                Complete),
            ct);
        ct.Register(Complete);
    }

    sealed class AnonymousObserver<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted) : IObserver<T>
    {
        public void OnNext(T value) => onNext(value);
        public void OnError(Exception error) => onError(error);
        public void OnCompleted() => onCompleted();
    }
}
