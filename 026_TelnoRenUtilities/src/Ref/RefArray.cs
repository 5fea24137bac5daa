using System.Runtime.ExceptionServices;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities.Ref;

/// <summary>
/// Owns one share per element; Dispose releases them all, and copies of this struct hold the same
/// array.
/// </summary>
public readonly struct RefArray<T> : IDisposable, IEnumerable<Ref<T>> where T : class, IDisposable
{
    readonly Ref<T>[] _array;

    public RefArray<T> OrderByShare<TKey>(Func<T, TKey> keySelector)
    {
        var orderedKeys = new List<(Ref<T> r, TKey key)>(_array.Length);
        foreach (var item in _array)
        {
            var key = keySelector(item.Value);
            orderedKeys.Add((item, key));
        }
        // The keys are computed once per element before sorting, so the key selector is not run
        // again for each comparison.
        orderedKeys.Sort((a, b) => Comparer<TKey>.Default.Compare(a.key, b.key));

        var forwarders = new Ref<T>[orderedKeys.Count];
        var built = 0;
        try
        {
            // built counts the shares taken so far, so on failure only those are released.
            for (; built < orderedKeys.Count; built++)
            {
                forwarders[built] = orderedKeys[built].r.Share();
            }
        }
        catch
        {
            // Unwind the shares already taken so a failure mid-build cannot leak them.
            ReleaseAfterFailure(forwarders, built);
            throw;
        }
        return new RefArray<T>(forwarders);
    }


    public RefArray(int size)
    {
        _array = new Ref<T>[size];
    }
    
    /// <summary>
    /// Create a new array with only elements that match the predicate.
    /// This method shares ownership of the matching items with the new array.
    /// </summary>
    /// <param name="predicate">The function to test each item</param>
    /// <returns>A new RefArray with matching items shared</returns>
    public RefArray<T> WhereShare(Func<T, bool> predicate)
    {
        var selected = new List<Ref<T>>();
        try
        {
            foreach (var refItem in _array)
            {
                // A share is taken before the predicate runs, so a release racing with the
                // predicate cannot dispose the value while it is read.
                var item = refItem.Share();
                bool keep;
                try
                {
                    keep = predicate(item.Value);
                    if (keep) selected.Add(item);
                }
                catch
                {
                    // The predicate (or Add) failed: release the item taken for the
                    // failing candidate - it is not owned by 'selected'.
                    ReleaseAfterFailure(item, selected.Count);
                    throw;
                }
                // The share taken for a rejected item is released straight away.
                if (!keep) item.Dispose(); // Release the share taken for a rejected item
            }
            return new RefArray<T>(selected.ToArray());
        }
        catch
        {
            // Unwind everything already selected so an enumeration failure cannot leak.
            for (var i = 0; i < selected.Count; i++)
            {
                // The failing candidate was released in the inner catch, so only the items in
                // selected are released here.
                ReleaseAfterFailure(selected[i], i);
            }
            throw;
        }
    }
    
    public RefArray(Ref<T>[] array)
    {
        _array = array;
    }
    
    public void Dispose()
    {
        // Release every element even when one of them fails: bailing out on the first
        // failure would leave the remaining shares owned by the failed instance forever.
        ExceptionDispatchInfo? pending = null;
        // With three elements where the first and third throw, all three are released, the first
        // failure is rethrown and the third is logged.
        for (var i = 0; i < _array.Length; i++)
        {
            try
            {
                _array[i].Dispose();
            }
            catch (Exception ex)
            {
                if (pending is null)
                {
                    pending = ExceptionDispatchInfo.Capture(ex);
                }
                else
                {
                    // Only the first failure can be rethrown, so record the rest.
                    WarnQuietly(ex, $"Releasing element {i} of {_array.Length} failed after an earlier element failed; the earlier failure is rethrown");
                }
            }
        }
        // Throw keeps the original stack trace of the first failure.
        pending?.Throw();
    }
    
    public RefArray<T> Share()
    {
        var newArray = new Ref<T>[this._array.Length];
        var built = 0;
        try
        {
            for (; built < this._array.Length; built++)
            {
                newArray[built] = this._array[built].Share();
            }
        }
        catch
        {
            // Unwind the shares already taken so a failure mid-build cannot leak them.
            ReleaseAfterFailure(newArray, built);
            throw;
        }
        return new RefArray<T>(newArray);
    }

    public static implicit operator Ref<T>[](RefArray<T> v)
    {
        // The returned array is the live backing store, not a copy; disposing it and this RefArray
        // releases the same shares twice.
        return v._array;
    }

    public Ref<T> this[int i]
    {
        get => _array[i];
        set => _array[i] = value;
    }

    public int Length => _array.Length;

    public IEnumerator<Ref<T>> GetEnumerator()
    {
        return ((IEnumerable<Ref<T>>)_array).GetEnumerator();
    }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    
    public RefArray<TOutput> ConvertAll<TOutput>(Converter<Ref<T>, Ref<TOutput>> converter)
        where TOutput : class, IDisposable
    {
        var newArray = new Ref<TOutput>[_array.Length];
        var built = 0;
        try
        {
            for (; built < _array.Length; built++)
            {
                // Whatever the converter returns is owned by the new array, and the source keeps
                // its own shares.
                newArray[built] = converter(_array[built]);
            }
        }
        catch
        {
            // Unwind the conversions already taken so a failure mid-build cannot leak them.
            ReleaseAfterFailure(newArray, built);
            throw;
        }
        return new RefArray<TOutput>(newArray);
    }
    
    /// <summary>
    /// Releases every element of an under-built result array. Best effort and
    /// non-throwing by design - it is only ever invoked while unwinding another failure.
    /// </summary>
    private static void ReleaseAfterFailure<TRef>(Ref<TRef>[] acquired, int count)
        where TRef : class, IDisposable
    {
        for (var i = 0; i < count; i++)
        {
            ReleaseAfterFailure(acquired[i], i);
        }
    }
    
    private static void ReleaseAfterFailure<TRef>(Ref<TRef> acquired, int index)
        where TRef : class, IDisposable
    {
        // Best effort: this runs while unwinding another failure, so a release failure
        // here is recorded and must not mask the original exception.
        try
        {
            acquired.Dispose();
        }
        catch (Exception ex)
        {
            WarnQuietly(ex, $"Releasing element {index} failed while undoing a failed build; the build failure is rethrown");
        }
    }

    /// <summary>
    /// Records a failure raised while reporting another failure. Must never throw or the
    /// original exception would be masked - hence the catch-all.
    /// </summary>
    private static void WarnQuietly(Exception failure, string message)
    {
        try
        {
            // Logging may throw here too, so it is wrapped to keep the original exception in
            // flight.
            Log.Utilities.Warn(failure, message);
        }
        catch
        {
            // Reporting on an already-failing path must not throw.
        }
    }
}
