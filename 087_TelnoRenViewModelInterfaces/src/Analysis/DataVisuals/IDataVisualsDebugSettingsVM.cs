/*
 * Read-only debug options for the 3D data visuals viewport. They cover projection type, Helix
 * Toolkit camera mode, which camera interactions are enabled, and which overlays and statistics
 * are shown. A 3D visual holds the debug content, and every member is a getter, so only the
 * implementer sets these values.
 */
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

public interface IDataVisualsDebugSettingsVM : IDisposable
{
    bool IsOrthographicViewport { get; }
    CameraMode CameraMode { get; }
    bool IsRotationEnabled { get; }
    bool IsMoveEnabled { get; }
    bool IsPanEnabled { get; }
    bool IsZoomEnabled { get; }
    bool IsChangeFieldOfViewEnabled { get; }
    bool ShowViewCube { get; }
    bool ShowCoordinateSystem { get; }
    bool ShowCameraInfo { get; }
    bool ShowCameraTarget { get; }
    bool ShowFrameRate { get; }
    bool ShowFieldOfView { get; }
    bool ShowTriangleCountInfo { get; }
    ModelVisual3D DebugVisuals { get; }
}
