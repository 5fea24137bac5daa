/*
 * Publishes key-metric statistics as a DynamicData cache keyed by result type, one statistic per
 * key, plus a busy stream.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using DynamicData;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;

public interface IKeyMetricAnalysisSource
{
    IObservableCache<IBaseStatistic, AnalysisResultTypeEnum> KeyMetrics { get; }
    IObservable<bool> IsBusy { get; }
}
