namespace TelnoRen.Utilities.Ref;

using System.Collections;

/// <summary>
///     <para>
///         Owning list of reference instances.
///         On <see cref="Dispose" />, this object decrements the count of every item in this list
///         by calling <see cref="Ref{T}.Dispose" />.
///     </para>
/// </summary>
/// <remarks>
///     Do not pass this type by-value, instead use a <see langword="ref" />.
/// </remarks>
public readonly struct RefList<T> : IDisposable, IEnumerable<Ref<T>> where T : class, IDisposable
{
    private readonly List<Ref<T>> _list;

    public RefList()
    {
        // A default(RefList) skips this constructor and has a null list, so every member throws on
        // it.
        _list = [];
    }

    public RefList(List<Ref<T>> list)
    {
        // The given list is used directly, not copied, so later changes by the caller show up
        // here.
        _list = list;
    }

    public RefList(Ref<T>[] array)
    {
        _list = [..array];
    }

    public void Dispose()
    {
        // Any exception stops the loop, so later items stay unreleased; Releases.DisposeEach
        // continues past failures.
        foreach (Ref<T> rcb in _list) rcb.Dispose();
    }

    public int Length => _list.Count;

    public RefList<T> Share()
    {
        // Each item gets its own new reference, so both lists must be disposed separately.
        List<Ref<T>> sharedList = new(_list.Count);
        for (int i = 0; i < _list.Count; i++)
            sharedList.Add(_list[i].Share());

        return new RefList<T>(sharedList);
    }

    /// <summary>
    /// Hands out the backing list itself, so the caller can change what this list will dispose.
    /// </summary>
    public static implicit operator List<Ref<T>>(RefList<T> v)
    {
        return v._list;
    }

    public static implicit operator Ref<T>[](RefList<T> v)
    {
        return v._list.ToArray();
    }

    public Ref<T> this[int i] => _list[i];

    public void Add(Ref<T> @ref)
    {
        _list.Add(@ref);
    }

    public IEnumerator<Ref<T>> GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
