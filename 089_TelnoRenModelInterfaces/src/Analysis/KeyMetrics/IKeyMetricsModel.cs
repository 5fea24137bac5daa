/*
 * Contract for a disposable model that publishes combined key-metric statistics, keyed by analysis
 * result type, as a DynamicData cache, along with a busy-state stream.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

using DynamicData;

namespace TelnoRen.Model.Interfaces.Analysis.KeyMetrics;

public interface IKeyMetricsModel : IDisposable
{
    IObservableCache<IBaseStatistic, AnalysisResultTypeEnum> KeyMetricsCombined { get; }
    IObservable<bool> IsBusy { get; }
}
