// Stand-in for HelixToolkit.Wpf: the camera modes of the 3D viewport, as the view models list and select them.
namespace HelixToolkit.Wpf;

/// <summary>
/// How the mouse moves the camera of a 3D viewport.
/// </summary>
public enum CameraMode
{
    /// <summary>The camera turns around its target.</summary>
    Inspect,

    /// <summary>The camera stays in place and turns its look direction.</summary>
    WalkAround,

    /// <summary>The camera position stays fixed.</summary>
    FixedPosition
}
