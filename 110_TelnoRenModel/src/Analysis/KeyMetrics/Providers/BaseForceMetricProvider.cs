/*
 * Converts a force plate view's samples into three time-series data sources named "ForceX",
 * "ForceY" and "ForceZ", stored in the base provider's cache. Both force subclasses call
 * ExtractRawForces from their constructor, with IsBusySubject set to true before the call and
 * false after it. IsBusy exposes that subject directly.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers;

public abstract class BaseForceMetricProvider : BaseMetricProvider
{
    public override IObservable<bool> IsBusy => IsBusySubject;

    protected void ExtractRawForces(IForcePlateViewBase forcePlateView)
    {
        List<IMetricTimeSample> quantityForceX = new();
        List<IMetricTimeSample> quantityForceY = new();
        List<IMetricTimeSample> quantityForceZ = new();

        foreach (ForceSample forceData in forcePlateView.Data)
        {
            // X and Y are negated and Z keeps its sign, with each sample keeping its own time.
            quantityForceX.Add(new QuantityTimeSample(forceData.Fx * -1, forceData.Time));
            quantityForceY.Add(new QuantityTimeSample(forceData.Fy * -1, forceData.Time));
            quantityForceZ.Add(new QuantityTimeSample(forceData.Fz, forceData.Time));
        }

        // Each source is a one-value Observable.Return snapshot, so later changes to the plate
        // view are not reflected, and calling this again replaces the sources of the same name.
        AddDataSource(new TimeSeriesDataSource("ForceX", Observable.Return(new DataSourceValue<TimeSampleCollection>(new TimeSampleCollection(quantityForceX)))));
        AddDataSource(new TimeSeriesDataSource("ForceY", Observable.Return(new DataSourceValue<TimeSampleCollection>(new TimeSampleCollection(quantityForceY)))));
        AddDataSource(new TimeSeriesDataSource("ForceZ", Observable.Return(new DataSourceValue<TimeSampleCollection>(new TimeSampleCollection(quantityForceZ)))));
    }
}
