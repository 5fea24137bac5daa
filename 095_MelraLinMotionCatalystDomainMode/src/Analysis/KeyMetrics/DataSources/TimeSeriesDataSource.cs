/*
 * Data source of time sample collections; GetValueAt reads the nearest sample in the current
 * collection.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;

public sealed class TimeSeriesDataSource : BasicDataSource<TimeSampleCollection>
{
	public TimeSeriesDataSource(string name, IObservable<DataSourceValue<TimeSampleCollection>> timeSamples) : 
		base(name, timeSamples)
	{
	}

	public IQuantity? GetValueAt(TimeSpan time)
	{
		// Yields null when the current value holds no collection, as with the NotInstantiated
		// placeholder.
		return Value.Value?.GetValueAt(time);
	}
}
