/*
 * Turns a torque-person view's samples into a time-series source named TorquePersonZ, observed on
 * the default scheduler. Busy is set during each sample conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using UnitsNet;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers
{
  public sealed class TorqueMetricProvider : BaseMetricProvider
  {
    private readonly ISchedulers _schedulers;

    public TorqueMetricProvider(ITorquePersonZAnalysis torqueAnalysis, ISchedulers schedulers)
    {
      _schedulers = schedulers;
      // With zero views the provider has no sources. Otherwise the last view is used: for example,
      // a Count of 3 uses Views[2], and a Count of 1 uses Views[0].
      switch (torqueAnalysis.Views.Count)
      {
        case 0:
          return;
        case 1:
          AddDataSource(new TimeSeriesDataSource("TorquePersonZ", ExtractTorque(torqueAnalysis.Views[0])));
          break;
        default:
          AddDataSource(new TimeSeriesDataSource("TorquePersonZ", ExtractTorque(torqueAnalysis.Views[torqueAnalysis.Views.Count - 1])));
          break;
      }
    }

    private System.IObservable<DataSourceValue<TimeSampleCollection>> ExtractTorque(ITorquePersonView torquePersonView)
    {
      return torquePersonView.Samples.ObserveOn(_schedulers.Default).Select(v =>
      {
        if (!v.HasValue)
        {
          // Missing samples give an empty collection rather than null, and busy is not raised.
          return new DataSourceValue<TimeSampleCollection>(new TimeSampleCollection(new List<IMetricTimeSample>()), "No torque data available");
        }
        IsBusySubject.OnNext(true);
        var result = v.Value.Select(sample => new QuantityTimeSample(sample.Data, sample.Time))
          .Cast<IMetricTimeSample>().ToList();
        IsBusySubject.OnNext(false);

        return new DataSourceValue<TimeSampleCollection>(new TimeSampleCollection(result));
      });
    }

    public override string ProviderId => "Torque";

    /// <summary>
    /// Unlike the other providers, busy comes only from this provider's own subject.
    /// </summary>
    public override IObservable<bool> IsBusy => IsBusySubject.ObserveOn(_schedulers.Default);
  }
}
