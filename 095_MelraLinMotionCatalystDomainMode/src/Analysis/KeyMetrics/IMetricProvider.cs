/*
 * A disposable source of metric data sources looked up by property name, with an observable busy
 * flag.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics
{
    public interface IMetricProvider : IDisposable
    {
        string ProviderId { get; } //Mimic Data Source ID        
        IMetricDataSource GetDataSource(string propertyName);
        IObservable<bool> IsBusy { get; }
    }
}
