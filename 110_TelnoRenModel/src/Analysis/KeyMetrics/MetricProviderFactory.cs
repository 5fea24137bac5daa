/*
 * Builds the list of metric providers for one take from the data it contains and the analyses
 * passed in. The list is yielded lazily, so providers are only constructed when the caller
 * enumerates it, and each enumeration creates new instances. Force and torque providers appear
 * only when the take has force data. The center-of-pressure, phase-stance and shaft-fitting
 * providers are always included. A launch-monitor provider is added last, and only when stroke
 * data is present.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Analysis.KeyMetrics.Providers;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using IPhaseStanceAnalysisPlayback = TelnoRen.Model.Interfaces.Analysis.Stance.IPhaseStanceAnalysisPlayback;

namespace TelnoRen.Model.Analysis.KeyMetrics;

public sealed class MetricProviderFactory : IMetricProviderFactory
{
    public IEnumerable<IMetricProvider> CreateProviders(
        ITakeDataView dataView,
        ISchedulers schedulers,
        IPhaseStanceAnalysisPlayback phaseStance,
        IPelviRaAnalysis pelviRa,
        ITorquePersonZAnalysis torquePersonZAnalysis,
        ICenterOfPressureAnalysis centerOfPressure
    )
    {
        // ForceProvider is special, it determines whether providing Force1, Force2, Force3 etc
        var forceProvider = CreateForceProvider(dataView);

        // The torque provider is tied to the force check, so a take without force data gets
        // neither force nor torque metrics.
        if (forceProvider is not null)
        {
            yield return forceProvider;
            yield return new TorqueMetricProvider(torquePersonZAnalysis, schedulers);
        }

        yield return new CopMetricProvider(centerOfPressure, schedulers);
        yield return new PhaseStanceMetricProvider(phaseStance, schedulers);
        yield return new ShaftFittingMetricProvider(pelviRa, schedulers);

        // The null-conditional means a missing launch monitor and missing stroke data both skip
        // this provider.
        if (dataView.LaunchMonitor?.StrokeData is not null)
        {
            yield return new LaunchMonitorMetricProvider(dataView.LaunchMonitor);
        }
    }

    private static IMetricProvider? CreateForceProvider(ITakeDataView dataView)
    {
        // The number of force entries picks the provider, for example 0 gives null, 2 gives the
        // dual provider, and 3 or more give the N provider.
        return dataView.ForceWithLayout.Count switch
        {
            0 => null,
            1 => new SingleForceMetricProvider(dataView),
            2 => new DualForceMetricProvider(dataView),
            _ => new NForceMetricProvider(dataView)
        };
    }
}
