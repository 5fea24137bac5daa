/*
 * Adds a stream of optional phase-stance results to a disposable key-metric source.
 */
using DynamicData.Kernel;


namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;

public interface IPhaseStanceAnalysisPlayback : IKeyMetricAnalysisSource, IDisposable
{
    IObservable<Optional<IPhaseStanceAnalysisResult>> PhaseStances { get; }
}
