using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace TelnoRen.ViewModel.Library;

/// <summary>
/// Read-only list of view models built from source items: UpdateItemsAsync loads the sources off the
/// calling thread, turns each into a view model, orders them by the comparer and replaces the list
/// on the calling context. View models that leave the list are disposed when disposable.
/// </summary>
public sealed class FilteredTransformableCollection<TSource, TTarget> : IDisposable
{
    private readonly Func<TSource, TTarget> _transform;
    private readonly IComparer<TTarget> _comparer;
    private readonly ObservableCollection<TTarget> _items = new();
    private readonly BehaviorSubject<bool> _isBusy = new(false);
    private bool _isDisposed;

    public FilteredTransformableCollection(Func<TSource, TTarget> transform, IComparer<TTarget> comparer = null)
    {
        _transform = transform ?? throw new ArgumentNullException(nameof(transform));
        _comparer = comparer ?? Comparer<TTarget>.Default;
        Items = new ReadOnlyObservableCollection<TTarget>(_items);
    }

    public ReadOnlyObservableCollection<TTarget> Items { get; }

    /// <summary>
    /// True while an update is loading; starts false.
    /// </summary>
    public IObservable<bool> IsBusy => _isBusy;

    /// <summary>
    /// A null result from getItems empties the list.
    /// </summary>
    public async Task UpdateItemsAsync(Func<IEnumerable<TSource>> getItems)
    {
        if (getItems == null)
            throw new ArgumentNullException(nameof(getItems));
        if (_isDisposed)
            return;

        _isBusy.OnNext(true);
        try
        {
            List<TSource> sources = await Task.Run(() => getItems()?.ToList() ?? new List<TSource>());
            if (_isDisposed)
                return;

            List<TTarget> targets = sources.Select(_transform).OrderBy(t => t, _comparer).ToList();
            ClearItems();
            foreach (TTarget target in targets)
                _items.Add(target);
        }
        finally
        {
            if (!_isDisposed)
                _isBusy.OnNext(false);
        }
    }

    private void ClearItems()
    {
        List<TTarget> old = _items.ToList();
        _items.Clear();
        foreach (IDisposable disposable in old.OfType<IDisposable>())
            disposable.Dispose();
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;
        ClearItems();
        _isBusy.OnCompleted();
        _isBusy.Dispose();
    }
}
