/*
 * Force provider that builds the ForceX, ForceY and ForceZ sources from a take's combined force
 * view, and rejects takes without one.
 */
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.KeyMetrics.Providers;

public sealed class DualForceMetricProvider : BaseForceMetricProvider
{
    public DualForceMetricProvider(ITakeDataView dataView)
    {
        if (dataView.CombinedForce == null)
        {
            throw new ArgumentException("Combined force cannot be null for DualForceMetricProvider.");
        }

        // Extraction runs synchronously, so the busy subject is already false again once
        // construction returns.
        IsBusySubject.OnNext(true);
    
        ExtractRawForces(dataView.CombinedForce);

        IsBusySubject.OnNext(false);
    }

    public override string ProviderId => "Force";
}
