/*
 * Mirrors a DynamicData cache of statistics as data sources keyed by the cache key. The
 * constructor subscribes to the cache's change stream. Each change then adds a source, pushes a
 * new value into an existing source, or removes a source. The subscription is held in a group and
 * released before the base class disposes the sources.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers;

public sealed class MetricReferenceProvider : BaseMetricProvider
{
    private readonly DisposableGroup _subscriptions = new();
    
    public MetricReferenceProvider(IObservableCache<IBaseStatistic, string> metrics)
    {
        // Connect first emits the cache's current items as Add changes, so existing metrics get
        // sources right away.
        metrics.Connect()
               .SubCatchLog(HandleMetricChange)
               .AddTo(_subscriptions);
    }

    private void HandleMetricChange(IChangeSet<IBaseStatistic, string> metrics)
    {
        try
        {
            foreach (var metric in metrics)
            {
                switch (metric.Reason)
                {
                    case ChangeReason.Add:
                        // The BehaviorSubject holds the current statistic, so new subscribers
                        // receive the latest value immediately.
                        AddDataSource(new MetricQuantityDataSource(metric.Key, new BehaviorSubject<DataSourceValue<IBaseStatistic>>(new DataSourceValue<IBaseStatistic>(metric.Current))));
                        break;
                    case ChangeReason.Update:
                        // An Update for a key with no source logs a warning in GetDataSource and
                        // is then skipped.
                        GetDataSource(metric.Key)
                            ?.UpdateDataSourceValue(metric.Current);
                        break;
                    case ChangeReason.Remove:
                        RemoveDataSource(metric.Key);
                        break;
                    case ChangeReason.Refresh:
                    case ChangeReason.Moved:
                        // The exception exits the loop, so any later changes in the same change
                        // set are not applied, and the catch below only logs.
                        throw new NotSupportedException($"Operation {metric.Reason} not supported");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed to handle metric updates");
        }
    }

    public override string ProviderId => "Metric";
    public override IObservable<bool> IsBusy => IsBusySubject.AsObservable();

    public override void Dispose()
    {
        // Subscriptions are disposed first, so no change can reach a data source while the base
        // class disposes it.
        _subscriptions.Dispose();
        base.Dispose();
    }
}
