/*
 * Looks up a phase stance by time or by phase index; either lookup may return null.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;

public interface IPhaseStanceAnalysisResult
{
	PhaseStance? GetPhaseStanceForTime(TimeSpan time);
	PhaseStance? GetPhaseStanceForPhase(int phaseIndex);
}
