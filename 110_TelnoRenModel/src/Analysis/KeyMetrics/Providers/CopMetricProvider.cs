/*
 * Exposes a center-of-pressure analysis as two time-series data sources of distribution
 * percentages, one heel-to-toe and one left-right. Each source maps the analysis's
 * CenterOfPressure stream on the default scheduler. Every emitted optional view is rebuilt into a
 * fresh sample collection. IsBusy merges the provider's own subject with the analysis's busy
 * stream, so it reports true while either one is busy.
 */
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using MelraLin.Utils.Rx;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers;

public sealed class CopMetricProvider : BaseMetricProvider
{
    private readonly ISchedulers _schedulers;

    public override string ProviderId => "Cop";
    public override IObservable<bool> IsBusy { get; }

    public CopMetricProvider(ICenterOfPressureAnalysis centerOfPressure, ISchedulers schedulers)
    {
        _schedulers = schedulers;
        // CombineLatest emits only after both streams have produced a value, and
        // DistinctUntilChanged drops repeated states.
        IsBusy = IsBusySubject.ObserveOn(schedulers.Default)
                               .CombineLatest(centerOfPressure.IsBusy, (b1, b2) => b1 || b2)
                               .DistinctUntilChanged();

        // This must run after _schedulers is assigned, because the ObserveOn calls read it when
        // the sources are built.
        CreateDataSources(centerOfPressure);
    }
    private void CreateDataSources(ICenterOfPressureAnalysis centerOfPressure)
    {
        AddDataSource(new TimeSeriesDataSource("HeelToeDistribution", centerOfPressure.CenterOfPressure
                                                                   .ObserveOn(_schedulers.Default)
                                                                   .Select(opt => GetDistribution(opt, copSample => copSample.HeelToeDistribution))));
        AddDataSource(new TimeSeriesDataSource("LeftRightDistribution", centerOfPressure.CenterOfPressure
                                                                   .ObserveOn(_schedulers.Default)
                                                                   .Select(opt => GetDistribution(opt, copSample => copSample.LeftRightDistribution))));
    }

    /// <summary>
    /// Applies the selector to each distribution sample and converts the ratio to percent, so 0.25
    /// as a decimal fraction becomes 25 %. A null ratio still adds a sample, with a null quantity.
    /// </summary>
    private static DataSourceValue<TimeSampleCollection> GetDistribution(Optional<ICenterOfPressureView> opt, Func<CopDistributionSample, Ratio?> distributionSelector)
    {
        List<IMetricTimeSample> samples = new();
        
        if (opt.HasValue)
            {
                samples.AddRange(opt.Value.Distribution.Values.Select(copSample =>
                {
                    var ratioDistribution = distributionSelector(copSample);
                    return new QuantityTimeSample(ratioDistribution?.ToUnit(RatioUnit.Percent), copSample.Time);
                }));
            }

            // An empty optional or an empty distribution yields a value with null data and a
            // message rather than an empty collection.
            return samples.Count > 0
                ? new DataSourceValue<TimeSampleCollection>(new TimeSampleCollection(samples))
                : new DataSourceValue<TimeSampleCollection>(null, "No Center of Pressure data available");
    }
}
