using System;
using System.Reactive.Concurrency;
using DynamicData;

namespace TelnoRen.Utilities;

/// <summary>
/// The list operator behind ObservableListEx.FilterOnObservableCopy: keeps an item while the
/// latest value of its own filter observable is true, re-evaluating whenever that observable
/// ticks (throttled per item when a throttle is given). Built on DynamicData's list operator.
/// </summary>
internal sealed class FilterOnObservableCopy<TObject>
    where TObject : notnull
{
	private readonly IObservable<IChangeSet<TObject>> _source;
	private readonly Func<TObject, IObservable<bool>> _filterFactory;
	private readonly TimeSpan? _buffer;
	private readonly IScheduler? _scheduler;

	public FilterOnObservableCopy(IObservable<IChangeSet<TObject>> source, Func<TObject, IObservable<bool>> filterFactory,
		TimeSpan? buffer = null, IScheduler? scheduler = null)
	{
		_source = source ?? throw new ArgumentNullException(nameof(source));
		_filterFactory = filterFactory ?? throw new ArgumentNullException(nameof(filterFactory));
		_buffer = buffer;
		_scheduler = scheduler;
	}

	public IObservable<IChangeSet<TObject>> Run()
	{
		return DynamicData.ObservableListEx.FilterOnObservable(_source, _filterFactory, _buffer, _scheduler);
	}
}
