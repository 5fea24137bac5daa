/*
 * Computes metrics over one time series. A derived calculation hands GetMetric a selector, and
 * each emission of the single time-series source is cut to the window given by the locations and
 * reduced by that selector into a statistic. The data source is checked once, when GetMetric is
 * called, so a wrong count or type throws MetricCalculationException to the caller instead of
 * producing a statistic. Everything after that runs per emission: a source error, an empty series,
 * bad locations or an empty window becomes a BaseStatistic in the Error state. A successful run
 * yields a RangeStatistic tagged with the window's start and end points.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Statistics;
using System.Reactive.Linq;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations;

/// <summary>
/// Base class for metric calculations on a single time series.
/// </summary>
public abstract class BaseTimeSeriesCalculation : IMetricCalculation
{
    /// <inheritdoc />
    public abstract string Name { get; }

    /// <inheritdoc />
    public abstract IObservable<IBaseStatistic> Calculate(IMetricDefinition metric, List<ILocation> locations, List<IMetricDataSource> dataSources);

    /// <summary>
    /// Creates a function that calculates the required index value on the given data.
    /// </summary>
    protected static Func<IEnumerable<IMetricTimeSample>, Enum, (IQuantity?, TimeSpan)> CreateIndexFunction(
        Func<IEnumerable<IMetricTimeSample>, Func<IMetricTimeSample, double?>, IMetricTimeSample?> func)
    {
        // The returned function converts each sample's value into the requested unit as a double
        // key for the picker, so samples in mixed units are compared on one scale; a sample
        // without a value gives a null key.
        return (quantities, unit) =>
        {
            IMetricTimeSample? sample = func(quantities, v => v.Value?.As(unit));

            // If the picker returns no sample, the result is a null quantity with a zero time;
            // otherwise the chosen sample's own value and timestamp are returned, so a max picker
            // yields both the peak and when it occurred.
            return sample is null ? (null!, TimeSpan.Zero) : (sample.Value, sample.Time);
        };
    }

    /// <summary>
    /// Gets the calculation for a simple quantity.
    /// </summary>
    protected static IObservable<IBaseStatistic> GetMetric(
        IMetricDefinition metric,
        List<ILocation> locations,
        List<IMetricDataSource> dataSources,
        Func<IEnumerable<IQuantity>, Enum, IQuantity> selector)
    {
        // ValidateDataSources runs here, before anything subscribes, so its exceptions reach the
        // caller directly and not the catch below.
        return ValidateDataSources(dataSources)
                            .ValueObservable.Select(ts =>
                            {
                                // An error reported by the source skips the calculation and is
                                // forwarded as the statistic's error state.
                                if (!string.IsNullOrEmpty(ts.ErrorDescription))
                                {
                                    return new BaseStatistic(null!, metric, MetricState.Error(ts.ErrorDescription)) as IBaseStatistic;
                                }

                                // Only MetricCalculationException is caught; any other exception
                                // from the range helpers or the selector propagates through the
                                // observable.
                                try
                                {
                                    IQuantity[] values = GetValuesWithinRange(
                                        locations, ts.Value, out Enum unit,
                                        out IPointOfInterest start, out IPointOfInterest end);

                                    // This overload stores no time, since its selector returns
                                    // only a quantity.
                                    return new RangeStatistic(
                                        selector(values, unit), metric, start, end, null, dataSources[0]);
                                }
                                catch (MetricCalculationException e)
                                {
                                    return new BaseStatistic(
                                        null!, metric, MetricState.Error(e.Message));
                                }
                            });
    }

    /// <summary>
    /// Gets the calculation for an entire time sample (including timestamp).
    /// </summary>
    protected static IObservable<IBaseStatistic> GetMetric(
        IMetricDefinition metric,
        List<ILocation> locations,
        List<IMetricDataSource> dataSources,
        Func<IEnumerable<IMetricTimeSample>, Enum, (IQuantity?, TimeSpan)> selector)
    {
        return ValidateDataSources(dataSources)
                            .ValueObservable.Select(ts =>
                            {
                                if (!string.IsNullOrEmpty(ts.ErrorDescription))
                                {
                                    return new BaseStatistic(null!, metric, MetricState.Error(ts.ErrorDescription)) as IBaseStatistic;
                                }

                                try
                                {
                                    // Samples are kept even when their value is null, so the
                                    // selector sees every sample in the window; the null-forgiving
                                    // values! only silences the nullability warning.
                                    IMetricTimeSample?[] values = GetSamplesWithinRange(
                                        locations, ts.Value, out Enum unit,
                                        out IPointOfInterest start, out IPointOfInterest end);

                                    (IQuantity? output, TimeSpan time) = selector(values!, unit);

                                    // Unlike the quantity overload, the time of the chosen sample
                                    // is stored with the statistic.
                                    return new RangeStatistic(
                                        output, metric, start, end, time, dataSources[0]);
                                }
                                catch (MetricCalculationException e)
                                {
                                    return new BaseStatistic(
                                        null!, metric, MetricState.Error(e.Message));
                                }
                            });
    }

    private static TimeSeriesDataSource ValidateDataSources(List<IMetricDataSource> dataSources)
    {
        // Exactly one data source is accepted; zero, or two or more, are rejected.
        if (dataSources.Count != 1)
        {
            throw new MetricCalculationException($"Illegal metric definition found. Expected 1 data source but got {dataSources.Count}.");
        }

        if (dataSources[0] is not TimeSeriesDataSource timeSeriesDataSource)
        {
            throw new MetricCalculationException("Illegal metric definition found. Data source needs to be a Time Series");
        }

        return timeSeriesDataSource;
    }

    private static IQuantity[] GetValuesWithinRange(
        List<ILocation> locations,
        TimeSampleCollection?  timeSeries,
        out Enum unit,
        out IPointOfInterest start,
        out IPointOfInterest end)
    {
        // The selector here takes just the quantity, so samples without a value are dropped from
        // the array.
        IQuantity[] values = GetRangeData(locations, timeSeries, out unit, out start, out end, static sample => sample.Value)
            .OfType<IQuantity>()
            .ToArray();

        // The window was already checked to be non-empty, so this catches the case where every
        // sample in it had no value.
        if (values.Length == 0)
        {
            throw new MetricCalculationException("No values found within the specified range.");
        }

        return values;
    }

    private static IMetricTimeSample?[] GetSamplesWithinRange(
        List<ILocation> locations,
        TimeSampleCollection? timeSeries,
        out Enum unit,
        out IPointOfInterest start,
        out IPointOfInterest end)
    {
        return GetRangeData(locations, timeSeries, out unit, out start, out end, static sample => sample);
    }

    private static T[] GetRangeData<T>(
        List<ILocation> locations,
        TimeSampleCollection? timeSeries,
        out Enum unit,
        out IPointOfInterest start,
        out IPointOfInterest end,
        Func<IMetricTimeSample, T> selector)
    {
        // The series is checked before the locations, so an empty series reports "No time samples
        // found." even when the locations are also invalid.
        unit = ValidateTimeSeries(timeSeries);
        (start, end) = GetStartAndEndPoints(locations);

        // timeSeries is non-null here because ValidateTimeSeries throws otherwise.
        return GetValuesInTimeRange(timeSeries!, start, end, selector);
    }

    private static Enum ValidateTimeSeries(TimeSampleCollection? timeSeries)
    {
        if (timeSeries == null || timeSeries.Count == 0)
        {
            throw new MetricCalculationException("No time samples found.");
        }

        // The unit of the first sample that has a value becomes the unit for the whole
        // calculation; every other value is converted into it, e.g. if that first value is in
        // degrees, later values are compared and reported in degrees.
        Enum? unit = timeSeries.FirstOrDefault(v => v.Value != null)?.Value?.Unit;

        if (unit == null)
        {
            throw new MetricCalculationException("No valid time samples found.");
        }

        return unit;
    }

    private static (IPointOfInterest start, IPointOfInterest end) GetStartAndEndPoints(List<ILocation> locations)
    {
        // One location must be a phase whose start and end points bound the window; two locations
        // must both be points of interest, the first taken as start and the second as end; any
        // other count, including zero, throws.
        return locations.Count switch
        {
            1 => GetPhasePoints(locations[0]),
            2 => GetPointsOfInterest(locations),
            _ => throw new MetricCalculationException($"Illegal metric definition found. Unexpected number of locations: {locations.Count}.")
        };
    }

    private static (IPointOfInterest start, IPointOfInterest end) GetPhasePoints(ILocation location)
    {
        if (location is not IPhase phase)
        {
            throw new MetricCalculationException("Illegal metric definition found. Location needs to be a phase.");
        }

        return (phase.StartPoint, phase.EndPoint);
    }

    private static (IPointOfInterest start, IPointOfInterest end) GetPointsOfInterest(List<ILocation> locations)
    {
        if (locations.Any(v => v is not IPointOfInterest))
        {
            throw new MetricCalculationException("Illegal metric definition found. Both locations need to be POIs.");
        }

        return ((IPointOfInterest)locations[0], (IPointOfInterest)locations[1]);
    }

    private static T[] GetValuesInTimeRange<T>(TimeSampleCollection timeSeries, IPointOfInterest start, IPointOfInterest end, Func<IMetricTimeSample, T> selector)
    {
        // The window is bounded by each point's default time relative to the trigger.
        T[] values = timeSeries
                    .GetSamplesBetween(start.DefaultTimeRelativeToTrigger, end.DefaultTimeRelativeToTrigger)
                    .Select(selector)
                    .ToArray();

        // An empty window throws with the same message as the all-null check in
        // GetValuesWithinRange, so the two cases produce the same error text.
        if (values.Length == 0)
        {
            throw new MetricCalculationException("No values found within the specified range.");
        }

        return values;
    }
}
