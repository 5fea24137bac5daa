/*
 * Streams the phase-stance result as an Optional alongside a busy flag.
 */
using DynamicData.Kernel;

namespace TelnoRen.Model.Interfaces.Analysis.Stance;

public interface IPhaseStanceAnalysisPlayback : IDisposable
{
    IObservable<Optional<IPhaseStanceAnalysisResult>> PhaseStances { get; }
    IObservable<bool> IsBusy { get; }
}
