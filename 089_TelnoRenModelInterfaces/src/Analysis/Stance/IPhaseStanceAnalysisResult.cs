/*
 * A phase-stance result holding stances keyed by bookmark Guid. It offers lookups by time or phase
 * index whose nullable return allows for no match.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

namespace TelnoRen.Model.Interfaces.Analysis.Stance;

public interface IPhaseStanceAnalysisResult
{
    IReadOnlyDictionary<Guid, IStanceSample> BookmarkToStance { get; }
    PhaseStance? GetPhaseStanceForTime(TimeSpan time);
    PhaseStance? GetPhaseStanceForPhase(int phaseIndex);
}
