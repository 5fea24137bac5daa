/*
 * Process-wide switch that makes CaptureRoutingDecision always report exact routing active.
 */
namespace TelnoRen.Model.Capture;

public static class CaptureRoutingFeatureFlags
{
    public static bool UseExactCaptureRouting { get; set; }
}
