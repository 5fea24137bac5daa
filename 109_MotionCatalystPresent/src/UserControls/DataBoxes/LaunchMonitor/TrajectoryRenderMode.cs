namespace MotionCatalyst.Present.UserControls.DataBoxes.LaunchMonitor;

/// <summary>
/// Defines the rendering mode for trajectory visualization
/// </summary>
public enum TrajectoryRenderMode
{
    /// <summary>
    /// Side view - shows distance vs height profile with ground plane
    /// </summary>
    SideView,
    
    /// <summary>
    /// Top view - shows distance vs lateral deviation with target projection
    /// </summary>
    TopView
}
