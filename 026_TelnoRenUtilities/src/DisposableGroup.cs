namespace TelnoRen.Utilities;

/// <summary>
/// Owns its items. Once disposed, the group disposes anything added to it immediately instead of
/// keeping it. Enumerable (non-generic) only so that it can be filled by a collection expression or
/// initializer, e.g. <c>DisposableGroup subs = [];</c>.
/// </summary>
public sealed class DisposableGroup : IDisposable, System.Collections.IEnumerable
{
    private int _count;
    private List<IDisposable>? _disposables;
    private bool _disposed;

    public DisposableGroup(params IDisposable[] disposables)
    {
        _disposables = disposables.ToList();
    }

    public DisposableGroup(IEnumerable<IDisposable> disposables)
    {
        _disposables = disposables.ToList();
    }

    public bool IsDisposed => Volatile.Read(ref _disposed);

    public void Add(IDisposable item)
    {
        ArgumentNullException.ThrowIfNull(item, nameof(item));

        // The disposed check and the add share one lock, so an item cannot slip into a list that
        // Dispose has already taken.
        lock (this)
        {
            if (_disposed)
            {
                item.Dispose();
                return;
            }

            _disposables ??= [];
            _disposables.Add(item);
            Interlocked.Increment(ref _count);
        }
    }

    /// <summary>Adds the item (disposed at once if the group already is) and returns it, for field initialisation.</summary>
    public T AddReturn<T>(T item) where T : IDisposable
    {
        Add(item);
        return item;
    }

    public void AddRange(IEnumerable<IDisposable> items)
    {
        ArgumentNullException.ThrowIfNull(items, nameof(items));

        lock (this)
        {
            if (_disposed)
            {
                // On a disposed group, every item in the sequence is disposed at once.
                foreach (IDisposable item in items)
                {
                    item.Dispose();
                }

                return;
            }

            _disposables ??= [];

            foreach (IDisposable item in items)
            {
                _disposables.Add(item);
                Interlocked.Increment(ref _count);
            }
        }
    }

    public void Dispose()
    {
        List<IDisposable>? disposables = null;

        lock (this)
        {
            // Only the first call takes the list. Later calls find nothing and return.
            if (!_disposed)
            {
                disposables = _disposables;
                _disposables = null;
                _disposed = true;
                Interlocked.Exchange(ref _count, 0);
            }
        }

        if (disposables is null)
        {
            return;
        }

        // Items are disposed outside the lock, in insertion order. Meanwhile, other threads see
        // _disposed and dispose their own additions.
        foreach (IDisposable disposable in disposables)
        {
            disposable?.Dispose();
        }
    }

    public bool Remove(IDisposable item)
    {
        ArgumentNullException.ThrowIfNull(item, nameof(item));

        lock (this)
        {
            if (_disposed || _disposables is null)
            {
                return false;
            }

            // A removed item is not disposed, and ownership goes back to the caller. Only the
            // first occurrence is removed.
            if (_disposables.Remove(item))
            {
                Interlocked.Decrement(ref _count);
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// A snapshot of the items held now (empty once disposed).
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        lock (this)
        {
            return (_disposables?.ToArray() ?? []).GetEnumerator();
        }
    }
}
