/*
 * Turns an indexed statistic from one other metric into a timing value measured against a point of
 * interest. Calculate checks the shape of its inputs up front and throws
 * MetricCalculationException with the offending arguments attached. Problems in individual emitted
 * values do not end the returned observable; they become error statistics inside it.
 */
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Statistics;
using MelraLin.Utils.Extensions;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations.Implementations;

public sealed class TimingCalculation : IMetricCalculation
{
    public string Name => "Timing";

    public IObservable<IBaseStatistic> Calculate(
        IMetricDefinition metric,
        List<ILocation> locations,
        List<IMetricDataSource> dataSources)
    {
        // Exactly one data source and exactly one location are required. The source must be a
        // MetricQuantityDataSource and the location an IPointOfInterest.
        if (dataSources.Count != 1)
            throw new MetricCalculationException("Unexpected number of data sources")
                .AddData(metric, nameof(metric))
                .AddData(dataSources, nameof(dataSources));

        if (locations.Count != 1)
            throw new MetricCalculationException("Unexpected number of locations")
                .AddData(metric, nameof(metric))
                .AddData(locations, nameof(locations));

        if (dataSources[0] is not MetricQuantityDataSource metricSource)
            throw new MetricCalculationException("Unexpected data source type")
                .AddData(metric, nameof(metric))
                .AddData(dataSources[0], "dataSources[0]");

        var loc = locations[0];

        if (loc is not IPointOfInterest poi)
            throw new MetricCalculationException("Unexpected location type")
                .AddData(metric, nameof(metric))
                .AddData(locations[0], "locations[0]");

        return metricSource
            .ValueObservable
            .Select(v => CreateTimingStatistic(v, poi, metric));
    }

    private static BaseStatistic CreateTimingStatistic(
        DataSourceValue<IBaseStatistic> metricSource,
        IPointOfInterest poi,
        IMetricDefinition metricDefinition)
    {
        // The checks run in order: the source's own error, then a missing value, then a wrong
        // type, then a missing index. The first problem found sets the error state.
        if (!string.IsNullOrEmpty(metricSource.ErrorDescription))
            return new BaseStatistic(null, metricDefinition, MetricState.Error(metricSource.ErrorDescription));

        if (metricSource.Value is null)
            return new BaseStatistic(null, metricDefinition,
                MetricState.Error("No value available for required metric source"));

        if (metricSource.Value is not IndexedStatistic stat)
            return new BaseStatistic(null, metricDefinition, MetricState.Error("Unexpected type for required metric source"));

        if (!stat.Index.HasValue)
            return new BaseStatistic(null, metricDefinition, MetricState.Error("Index is null for required metric source"));

        // The duration is the source index minus the point's default time relative to the trigger,
        // in milliseconds. For example, an index of 1.5 s against a default of 0.5 s yields 1000
        // ms.
        var duration = Duration.FromMilliseconds((stat.Index.Value - poi.DefaultTimeRelativeToTrigger).TotalMilliseconds);
        var relativeTimeSpan = poi.DefaultTimeRelativeToTrigger;

        // The result is indexed at the point's default time, not at the source index, and it keeps
        // the source statistic's data source.
        return new IndexedStatistic(duration, metricDefinition, relativeTimeSpan, stat.DataSource);
    }
}
