/*
 * Bundles three show flags, and HasAnyVisible is true when at least one of them is set.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;

internal readonly record struct VisibilitySettings(
    bool ShowMomentArm,
    bool ShowLineOfAction,
    bool ShowDistanceLabel)
{
    public bool HasAnyVisible => ShowMomentArm || ShowLineOfAction || ShowDistanceLabel;
}
