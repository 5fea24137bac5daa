/*
 * Reports the mean of a single time series over the window chosen by its locations, leaving
 * source, window and error handling to the base GetMetric.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using MelraLin.Utils.Extensions;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations.Implementations;

/// <summary>
/// Calculates the average of a time series.
/// </summary>
public sealed class AverageMetricCalculation : BaseTimeSeriesCalculation
{
    /// <inheritdoc />
    public override string Name => "Average";

    /// <inheritdoc />
    public override IObservable<IBaseStatistic> Calculate(IMetricDefinition metric, List<ILocation> locations, List<IMetricDataSource> dataSources)
    {
        return GetMetric(metric, locations, dataSources, AverageIgnoreNull);
    }

    private static IQuantity AverageIgnoreNull(IEnumerable<IQuantity> quantities, Enum unit)
    {
        // Each quantity is converted to the series unit before averaging and the mean is rebuilt
        // in that unit, e.g. 10, 20 and 30 give 20; the base class has already rejected an empty
        // window and dropped null values, so Average never sees an empty sequence.
        return Quantity.From(
            quantities
                .WhereNotNull()
                .Average(q => q.As(unit)), unit);
    }
}
