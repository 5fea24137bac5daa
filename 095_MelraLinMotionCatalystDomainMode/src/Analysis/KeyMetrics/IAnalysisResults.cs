/*
 * Collects one analysis run's statistics keyed by result type, together with its parameters and a
 * settable result code.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.Utils.Maybe;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;

public interface IAnalysisResults
{
    IReadOnlyDictionary<AnalysisResultTypeEnum, IBaseStatistic> AllResults { get; }
    IAnalysisParameters AnalysisParameters { get; }
    string ResultCode { get; set; }

    /// <summary>
    /// Both add methods return IAnalysisResults, so additions can be chained in one expression.
    /// </summary>
    IAnalysisResults AddResult<T>(T result) where T : IBaseStatistic;
    IAnalysisResults AddResults<T>(IEnumerable<T> results) where T : IBaseStatistic;
    /// <summary>
    /// Returns an Option, so the caller handles a missing result through it rather than by checking
    /// for null.
    /// </summary>
    Option<TStatistic> GetResult<TStatistic>(AnalysisResultTypeEnum type) where TStatistic : BaseStatistic;
    bool HasResults();
}
