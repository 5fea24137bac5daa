/*
 * Computes the change in a value between two points of interest, read from either a time series or
 * a point-of-interest data source. Calculate checks its arguments first and throws
 * MetricCalculationException for a data source count other than one, a location count other than
 * two, or a location that is not a point of interest. After that, each emission of the source
 * becomes a DeltaStatistic, or an error BaseStatistic when the source reports an error. GetValueAt
 * reads the value at each point, and GetDelta subtracts the first from the second.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Statistics;
using MelraLin.Utils.Extensions;
using System.Reactive.Linq;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations.Implementations;

/// <summary>
/// Calculates the delta between two points of interest.
/// </summary>
public sealed class DeltaMetricCalculation : BasePointOfInterestCalculation
{
    /// <inheritdoc />
    public override string Name => "Delta";

    /// <inheritdoc />
    public override IObservable<IBaseStatistic> Calculate(IMetricDefinition metric, List<ILocation> locations, List<IMetricDataSource> dataSources)
    {
        // These checks run before any observable is built, so a bad definition fails at the call
        // and not as an error statistic.
        if (dataSources.Count != 1)
        {
            throw new MetricCalculationException($"Illegal metric definition found. Expected 1 datasource but got: {dataSources.Count}.");
        }

        if (locations.Count != 2)
        {
            throw new MetricCalculationException($"Illegal metric definition found. Expected 2 locations but got: {locations.Count}.");
        }

        if (locations.Any(l => l is not IPointOfInterest))
        {
            throw new MetricCalculationException("Illegal metric definition found. Locations need to be a points of interest.");
        }

        IPointOfInterest first = (IPointOfInterest)locations[0];
        IPointOfInterest second = (IPointOfInterest)locations[1];

        // The concrete data source type decides where the value at each point is looked up; both
        // branches share the same error forwarding and delta step.
        return dataSources[0] switch
        {
            TimeSeriesDataSource tsds => tsds.ValueObservable.Select(ts =>
                {
                    if (!string.IsNullOrEmpty(ts.ErrorDescription))
                    {
                        return new BaseStatistic(null!, metric, MetricState.Error(ts.ErrorDescription))
                            as IBaseStatistic;
                    }

                    IQuantity? firstValue = GetValueAt(ts.Value, (IPointOfInterest)locations[0]);
                    IQuantity? secondValue = GetValueAt(ts.Value, (IPointOfInterest)locations[1]);

                    return GetDelta(metric, dataSources, firstValue, secondValue, first, second);
                }),
            PointOfInterestDataSource podsds => podsds.ValueObservable.Select(dict =>
                {
                    if (!string.IsNullOrEmpty(dict.ErrorDescription))
                    {
                        return new BaseStatistic(null!, metric, MetricState.Error(dict.ErrorDescription))
                            as IBaseStatistic;
                    }

                    IQuantity? firstValue = GetValueAt(dict.Value, (IPointOfInterest)locations[0]);
                    IQuantity? secondValue = GetValueAt(dict.Value, (IPointOfInterest)locations[1]);

                    return GetDelta(metric, dataSources, firstValue, secondValue, first, second);
                }),
            _ => throw new MetricCalculationException("Unexpected data source found.").AddData(dataSources[0], "dataSource")
        };
    }

    private static DeltaStatistic GetDelta(
        IMetricDefinition metric,
        List<IMetricDataSource> dataSources,
        IQuantity? firstValue,
        IQuantity? secondValue,
        IPointOfInterest first,
        IPointOfInterest second)
    {
        // A missing value at either point yields a DeltaStatistic with a null value, not an error
        // state.
        if (firstValue == null || secondValue == null)
        {
            return new DeltaStatistic(null!, metric, first, second, dataSources[0]);
        }

        // The result uses the first point's unit and the second value is converted into it, e.g.
        // 30 at the first point and 45 at the second give 15; a negative result means the value
        // fell.
        Enum unit = firstValue.Unit;

        return new DeltaStatistic(Quantity.From(secondValue.As(unit) - firstValue.As(unit), unit), metric, first, second, dataSources[0]);
    }
}
