/*
 * Design-time view model for the 3D data visuals debug view. It exposes camera, viewport and
 * pose-overlay options as plain auto-properties that raise no change notifications. All of them
 * start at default values, and Dispose does nothing.
 */
using HelixToolkit.Wpf;

using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class DataVisualsDebugViewDesignVM : IDataVisualsDebugViewVM
{
    public void Dispose()
    {

    }

    /// <summary>
    /// A new null is returned on each read, so any button bound to this command has nothing to run.
    /// </summary>
    public ICommand RestoreDefaultCommand => null;

    /// <summary>
    /// The lists of available modes and types start as null, so combo boxes bound to them show no
    /// entries until something assigns them.
    /// </summary>
    public IEnumerable<CameraMode> AvailableCameraModes { get; set; }

    public IEnumerable<CameraTypeEnum> AvailableCameraTypes { get; set; }

    public CameraMode CameraMode { get; set; }

    public CameraTypeEnum CameraType { get; set; }

    public bool IsOrthographicViewport { get; set; }

    public bool IsRotationEnabled { get; set; }

    public bool IsMoveEnabled { get; set; }

    public bool IsPanEnabled { get; set; }

    public bool IsZoomEnabled { get; set; }

    public bool IsChangeFieldOfViewEnabled { get; set; }

    /// <summary>
    /// The overlay flags from here down all default to false, so nothing extra is drawn in the
    /// designer.
    /// </summary>
    public bool ShowViewCube { get; set; }

    public bool ShowCoordinateSystem { get; set; }

    public bool ShowCameraInfo { get; set; }

    public bool ShowCameraTarget { get; set; }

    public bool ShowFrameRate { get; set; }

    public bool ShowFieldOfView { get; set; }

    public bool ShowTriangleCountInfo { get; set; }

    public bool ShowPlaneAxis { get; set; }

    public bool ShowPlaneCenter { get; set; }

    public bool ShowPoseKeyPoint { get; set; }

    public bool ShowPoseKeyPointName { get; set; }

    public bool ShowPoseKeyPointScore { get; set; }

    public bool ShowPersonBoundingBox { get; set; }

    public bool ShowPersonBoundingBoxMaxScore { get; set; }

    public bool ShowCutoffKeypoints { get; set; }
}
