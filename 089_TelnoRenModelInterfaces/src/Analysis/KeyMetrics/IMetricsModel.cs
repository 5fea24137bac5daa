/*
 * A registry of metric providers with cached results. Providers are added or removed singly or in
 * bulk. Results are read as DynamicData caches keyed by string, either combined or per category,
 * and single providers and metric values can also be looked up.
 */
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

namespace TelnoRen.Model.Interfaces.Analysis.KeyMetrics;

public interface IMetricsModel : IDisposable
{
    IObservableCache<IBaseStatistic, string> MetricsCombined { get; }
    IObservable<bool> IsBusy { get; }
    IObservableCache<IBaseStatistic, string> GetMetricsForCategory(MetricCategoryEnum category);
    /// <summary>
    /// RegisterProvider and DeregisterProvider return bool, unlike the bulk RegisterProviders,
    /// which returns nothing.
    /// </summary>
    bool RegisterProvider(IMetricProvider provider);
    bool DeregisterProvider(IMetricProvider provider);
    void RegisterProviders(IEnumerable<IMetricProvider> providers);
    IMetricProvider GetProvider(string providerId);
    IBaseStatistic GetMetricValue(IMetricDefinition metric);
}
