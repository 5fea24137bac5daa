/*
 * Force provider that requires a take's combined force view and builds the three force sources
 * from it, sharing the ProviderId "Force".
 */
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers;

public sealed class NForceMetricProvider : BaseForceMetricProvider
{
    public NForceMetricProvider(ITakeDataView dataView)
    {
        if (dataView.CombinedForce == null)
        {
            throw new ArgumentException("Combined force cannot be null for NForceMetricProvider.");
        }

        // The busy flag is raised and lowered around synchronous extraction, so it reads false
        // after construction.
        IsBusySubject.OnNext(true);
    
        ExtractRawForces(dataView.CombinedForce);

        IsBusySubject.OnNext(false);
    }

    public override string ProviderId => "Force";
}
