/*
 * Fixes the base data source to carry computed metric statistics and adds no behavior beyond the
 * base class.
 */
using System;
using System.Reactive.Subjects;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;

public sealed class MetricQuantityDataSource : BasicDataSource<IBaseStatistic>
{
	public MetricQuantityDataSource(string name, IObservable<DataSourceValue<IBaseStatistic>> metricObs) : base(name, metricObs)
	{
	}
}
