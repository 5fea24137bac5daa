/*
 * Republishes an upstream observable through a BehaviorSubject, so the latest value can be read at
 * once through Value and is replayed to each new subscriber. Before any emission it holds the
 * NotInstantiated placeholder. UpdateDataSourceValue pushes values into the same subject alongside
 * the upstream feed.
 */
using System;
using System.Reactive.Subjects;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;

public class BasicDataSource<TResult> : IMetricDataSource
{
	public BasicDataSource(string name, IObservable<DataSourceValue<TResult>> valueObservable)
	{
		Name = name;
		
		_valueSubject = new BehaviorSubject<DataSourceValue<TResult>>(DataSourceValue<TResult>.NotInstantiated);

		_sub = valueObservable.Subscribe(v => _valueSubject.OnNext(v));
	}

	public string Name { get; }
	public DataSourceValue<TResult> Value => _valueSubject.Value;
	public IObservable<DataSourceValue<TResult>> ValueObservable => _valueSubject;

	private readonly BehaviorSubject<DataSourceValue<TResult>> _valueSubject;
	private readonly IDisposable _sub;
	private bool _isDisposed = false;

	public void Dispose()
	{
		if (_isDisposed) return;

		try
		{
			_sub.Dispose();
			_valueSubject.Dispose();
		}
		finally
		{
			// The flag is set in finally, so a second call returns early even when the first
			// disposal threw.
			_isDisposed = true;
		}
	}

	public void UpdateDataSourceValue<TRes>(TRes value, string errorMessage = null)
	{
		// The value must be of this source's result type; a null message means no error.
		_valueSubject.OnNext(new DataSourceValue<TResult>((TResult)(object)value, errorMessage ?? string.Empty));
	}

	public override string ToString() => $"{nameof(Name)}: {Name}, {nameof(Value)}: {Value}";
}
