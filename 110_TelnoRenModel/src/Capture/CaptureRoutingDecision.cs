/*
 * Decides whether capture routing must be scoped per station and whether exact routing applies.
 */
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Interfaces.Capture;

namespace TelnoRen.Model.Capture;

public static class CaptureRoutingDecision
{
    public static bool RequiresStationScopedRouting(bool multiStationModeActive, CaptureRoutingModeSetting setting)
    {
        // Active never requires station scoping, ShadowCapture and MultiStationCapture always do,
        // and any other setting follows the live multi-station mode.
        return setting switch
        {
            CaptureRoutingModeSetting.Active => false,
            CaptureRoutingModeSetting.ShadowCapture or CaptureRoutingModeSetting.MultiStationCapture => true,
            _ => multiStationModeActive
        };
    }

    public static bool IsExactRoutingActive(CaptureRoutingPlan plan)
    {
        return IsExactRoutingActive(plan.RequiresStationScopedRouting);
    }

    public static bool IsExactRoutingActive(bool requiresStationScopedRouting)
    {
        // The global flag turns exact routing on regardless of the plan.
        return CaptureRoutingFeatureFlags.UseExactCaptureRouting || requiresStationScopedRouting;
    }
}
