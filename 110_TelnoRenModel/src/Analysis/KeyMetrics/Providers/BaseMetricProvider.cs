/*
 * Base for key-metric providers that keeps data sources in a concurrent dictionary keyed by source
 * name. Subclasses fill it through AddDataSource and RemoveDataSource, and consumers read it
 * through GetDataSource. IsBusySubject starts at false and is shared with subclasses for busy
 * reporting. Dispose releases that subject and each cached source, and only the first call does
 * this.
 */
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers;

public abstract class BaseMetricProvider : IMetricProvider
{
    protected readonly BehaviorSubject<bool>                                    IsBusySubject = new(false);
    private readonly   ConcurrentDictionary<string, IMetricDataSource>          _dataSources  = new();
    private            bool                                                              _isDisposed;
    
    public abstract string ProviderId { get; }
    public abstract IObservable<bool> IsBusy { get; }

    /// <inheritdoc />
    public IMetricDataSource? GetDataSource(string propertyName)
    {
        // Lookup returns an Optional, so an unknown name logs a warning and returns null instead
        // of throwing.
        if (_dataSources.Lookup(propertyName) is { HasValue: true } ds)
        {
            return ds.Value;
        }

        Log.Model.Warn($"No cached datasource for name {propertyName} in provider {ProviderId}");
        return null;
    }

    protected void AddDataSource(IMetricDataSource dataSource)
    {
        // Assigning through the indexer means a source with the same name replaces the earlier
        // entry.
        _dataSources[dataSource.Name] = dataSource;
    }

    protected void RemoveDataSource(string dataSource)
    {
        // Removing a name that is not cached does nothing.
        _dataSources.TryRemove(dataSource, out var unused);
    }
    
    public virtual void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            IsBusySubject.Dispose();
            foreach (var dataSource in _dataSources.Values)
            {
                dataSource.Dispose();
            }
        }
        finally
        {

            // Setting the flag in finally means a Dispose that throws partway is not retried on a
            // later call.
            _isDisposed = true;
        }
    }   
}
