using System;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;

namespace TelnoRen.Utilities;

/// <summary>
/// The list operator behind ObservableListEx.TransformAsyncCopy: maps every added or replaced
/// item through the asynchronous factory (given the item, the previous result if any, and its
/// index), removes results of removed items, and with transformOnRefresh also re-runs the factory
/// on refresh. Built on DynamicData's list operator.
/// </summary>
internal sealed class TransformAsyncCopy<TSource, TDestination>
    where TSource : notnull
    where TDestination : notnull
{
	private readonly IObservable<IChangeSet<TSource>> _source;
	private readonly Func<TSource, Optional<TDestination>, int, Task<TDestination>> _factory;
	private readonly bool _transformOnRefresh;

	public TransformAsyncCopy(IObservable<IChangeSet<TSource>> source,
		Func<TSource, Optional<TDestination>, int, Task<TDestination>> factory, bool transformOnRefresh)
	{
		_source = source ?? throw new ArgumentNullException(nameof(source));
		_factory = factory ?? throw new ArgumentNullException(nameof(factory));
		_transformOnRefresh = transformOnRefresh;
	}

	public IObservable<IChangeSet<TDestination>> Run()
	{
		return DynamicData.ObservableListEx.TransformAsync(_source, _factory, _transformOnRefresh);
	}
}
