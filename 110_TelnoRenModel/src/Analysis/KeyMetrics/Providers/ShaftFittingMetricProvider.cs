/*
 * Publishes three quantities from a shaft-fitting analysis's suggested shaft as key-metric
 * sources: peak lateral time, lateral speed and peak lateral speed. Each SelectSource call builds
 * its own pipeline on SuggestedShaft, so each source subscribes to it separately. Busy is the OR
 * of this provider's subject and the analysis's busy stream.
 */
using System;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using UnitsNet;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers
{
  public sealed class ShaftFittingMetricProvider : BaseMetricProvider
  {
    private readonly ISchedulers _schedulers;

    public ShaftFittingMetricProvider(IPelviRaAnalysis pelviRaAnalysis, ISchedulers schedulers)
    {
      _schedulers = schedulers;
      // No value is emitted until both streams have produced one. After that, consecutive equal
      // results are suppressed.
      IsBusy = IsBusySubject.ObserveOn(schedulers.Default)
        .CombineLatest(pelviRaAnalysis.IsBusy, (b1, b2) => b1 | b2)
        .DistinctUntilChanged();

      CreateDataSources(pelviRaAnalysis);
    }

    public override string ProviderId => "ShaftFitting";
    public override IObservable<bool> IsBusy { get; }

    private void CreateDataSources(IPelviRaAnalysis pelviRaAnalysis)
    {
      var peakLateralTime = SelectSource(pelviRaAnalysis, v => new DataSourceValue<IQuantity>(v.PeakLateralTime));
      var lateralSpeed = SelectSource(pelviRaAnalysis, v => new DataSourceValue<IQuantity>(v.LateralSpeed));
      var peakLateralSpeed = SelectSource(pelviRaAnalysis, v => new DataSourceValue<IQuantity>(v.PeakLateralSpeed));

      AddDataSource(new QuantityDataSource("PeakLateralTime", peakLateralTime));
      AddDataSource(new QuantityDataSource("LateralSpeed", lateralSpeed));
      AddDataSource(new QuantityDataSource("PeakLateralSpeed", peakLateralSpeed));
    }

    /// <summary>
    /// Applies the selector when a suggested shaft is present. Otherwise it yields a null quantity
    /// with the same message for all three sources.
    /// </summary>
    private IObservable<DataSourceValue<IQuantity>> SelectSource(IPelviRaAnalysis pelviRaAnalysis,
      Func<PelviRaSuggestedShaft, DataSourceValue<IQuantity>> selector)
    {
      return pelviRaAnalysis.SuggestedShaft
        .ObserveOn(_schedulers.Default)
        .Select(opt =>
          opt.HasValue
          ? selector(opt.Value)
          : new DataSourceValue<IQuantity>(null, "No shaft fitting data available. Please run shaft fitting analysis.")
        );
    }
  }
}
