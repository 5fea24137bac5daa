/*
 * Creates two analyses: a playback center-of-pressure analysis from a take data view with phase
 * stance and stance inputs, and a PelviRa analysis for a take id using a service and a unit of
 * work.
 */
using TelnoRen.Model.Interfaces.Analysis.Stance;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisFactory
{
	public ICenterOfPressureAnalysis CreateCenterOfPressureAnalysisPlayback(
        ITakeDataView dataView,
        IPhaseStanceAnalysisPlayback phaseStance,
        IStanceAnalysisPlayback stance);

    public IPelviRaAnalysis CreatePelviRaAnalysis(
        int takeId,
        IPelviRaService pelviRaService,
        IUnitOfWork unitOfWork);
}
