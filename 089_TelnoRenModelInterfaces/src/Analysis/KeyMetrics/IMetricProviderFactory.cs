/*
 * Builds a sequence of metric providers for one take data view from schedulers and the stance,
 * PelviRa, torque and center-of-pressure analyses. The using alias ties the
 * IPhaseStanceAnalysisPlayback name to the Stance namespace, so the parameter resolves to that
 * type even if another imported namespace declares the same name.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using IPhaseStanceAnalysisPlayback = TelnoRen.Model.Interfaces.Analysis.Stance.IPhaseStanceAnalysisPlayback;

namespace TelnoRen.Model.Interfaces.Analysis.KeyMetrics;

public interface IMetricProviderFactory
{
    IEnumerable<IMetricProvider> CreateProviders(ITakeDataView dataView,
                                                 ISchedulers schedulers,
                                                 IPhaseStanceAnalysisPlayback phaseStance,
                                                 IPelviRaAnalysis pelviRa,
                                                 ITorquePersonZAnalysis torquePersonZAnalysis,
                                                 ICenterOfPressureAnalysis centerOfPressure);
}
