/*
 * Reports the largest value of a single time series within the window, together with the time of
 * the sample that holds it.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations.Implementations;

/// <summary>
/// Calculates the maximum value of a time series.
/// </summary>
public sealed class MaxMetricCalculation : BaseTimeSeriesCalculation
{
    /// <inheritdoc />
    public override string Name => "Max";

    /// <inheritdoc />
    public override IObservable<IBaseStatistic> Calculate(IMetricDefinition metric, List<ILocation> locations, List<IMetricDataSource> dataSources)
    {
        // Samples are compared by their value converted to the series unit, and
        // CreateIndexFunction turns the chosen sample into its value and timestamp.
        return GetMetric(metric, locations, dataSources,
                         CreateIndexFunction(static (q, s) => q.MaxBy(s)));
    }
}
