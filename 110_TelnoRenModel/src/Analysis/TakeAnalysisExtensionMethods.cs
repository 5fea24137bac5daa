/*
 * Extension checks on a take's data view. Force and pressure data count as present when their
 * lists have any entries, and center-of-pressure distribution counts as available when either kind
 * is present.
 */
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis;

public static class TakeAnalysisExtensionMethods
{
    public static bool HasForceData(this ITakeAnalysis takeAnalysis)
    {
        return takeAnalysis.DataView.ForceWithLayout.Count > 0;
    }

    public static bool HasPressureData(this ITakeAnalysis takeAnalysis)
    {
        return takeAnalysis.DataView.PressureWithLayout.Count > 0;
    }

    public static bool HasCoPDistributionData(this ITakeAnalysis takeAnalysis)
    {
        return HasForceData(takeAnalysis) || HasPressureData(takeAnalysis);
    }
}
