/*
 * Builds analysis objects for a take: a center-of-pressure playback analysis wired from a data
 * view and two stance playbacks, and a PelviRa analysis that also gets the feature-flags model
 * this factory holds. The factory keeps no other state, so each call returns a new instance.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using TelnoRen.Model.Analysis.CenterOfPressure;
using TelnoRen.Model.Analysis.ShaftFitting;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Model.Interfaces.FeatureFlags;

namespace TelnoRen.Model.Analysis;

public sealed class AnalysisFactory : IAnalysisFactory
{
    private readonly IFeatureFlagsModel _featureFlagsModel;

    public AnalysisFactory(IFeatureFlagsModel featureFlagsModel)
    {
        _featureFlagsModel = featureFlagsModel;
    }

    public ICenterOfPressureAnalysis CreateCenterOfPressureAnalysisPlayback(ITakeDataView dataView,
        IPhaseStanceAnalysisPlayback phaseStance,
        IStanceAnalysisPlayback stance)
    {
        // The phase stance comes first and the data view second, unlike this method's parameter
        // order; each analysis gets its own view factory.
        return new CenterOfPressureAnalysisPlayback(phaseStance, dataView, stance, new CenterOfPressureViewFactory());
    }

    public IPelviRaAnalysis CreatePelviRaAnalysis(int takeId, IPelviRaService pelviRaService, IUnitOfWork unitOfWork)
    {
        return new PelviRaAnalysis(takeId, pelviRaService, unitOfWork, _featureFlagsModel);
    }
}
