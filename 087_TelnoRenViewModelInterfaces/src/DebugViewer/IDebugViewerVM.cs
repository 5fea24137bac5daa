/*
 * Declares the debug window's view model and its data visuals panel. The window model is reactive
 * and disposable, and exposes one child view model per debug area, such as pressure, lighting,
 * hardware status, capture, DirectX and feature flags. It also has a closing command and a
 * settable window state. The data visuals panel holds settable camera choices from
 * HelixToolkit.Wpf, interaction and readout toggles, skeleton overlay visibility flags, and a
 * command to restore defaults.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

/// <summary>
///  Interface for the debugger window.
/// </summary>
public interface IDebugViewerVM: IReactiveObject, IDisposable
{
    /// <summary>
    /// Exposed as a command, not an event, so a view can route window closing to it through
    /// binding.
    /// </summary>
    ICommand WindowClosingCommand { get; }

    IDataBoxPressureAndStanceDebugViewVM DataBoxPressureAndStance { get; }
    ILightingControlDebugViewVM LightingControl { get; }
    /// <summary>
    /// WindowState and ActiveVideoCaptureSources are the only settable members here; every other
    /// child view model is get-only through this interface.
    /// </summary>
    WindowStateInfo WindowState { get; set; }
    IFakeHardwareSettingsDebugViewVM FakeHardwareSettings { get; }
    IHardwareStatusDebugViewVM HardwareDebug { get; }
    ICustomHardwareSettingsDebugViewVM CustomHardwareSettings { get; }
    IPressureZeroSetDebugViewVM PressureZeroSet { get; }
    IForeSightDebuggingVM Foresight { get; }
    IStressTestingVM StressTesting { get; }
    IDataDumpViewVM DataDump { get; }
    ILaunchMonitorDebugVM LaunchMonitor { get; }
    ICaptureDebugViewVM Capture { get; }
    IDirectXDebugViewVM DirectXDebug { get; }
    IFeatureFlagsDebugViewVM FeatureFlags { get; }
    IActiveVideoCaptureSourcesViewVM ActiveVideoCaptureSources { get; set; }
    IDataVisualsDebugViewVM DataVisuals { get; }

}

public interface IDataVisualsDebugViewVM: IDisposable
{
    /// <summary>
    /// Named as a restore of defaults; which of the members below it resets is left to the
    /// implementation.
    /// </summary>
    ICommand RestoreDefaultCommand { get; }

    // Camera properties
    IEnumerable<HelixToolkit.Wpf.CameraMode> AvailableCameraModes { get; set; }
    /// <summary>
    /// Both Available lists are settable sequences that hold the choices for the CameraMode and
    /// CameraType selections.
    /// </summary>
    IEnumerable<MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.CameraTypeEnum> AvailableCameraTypes { get; set; }

    /// <summary>
    /// CameraMode is the HelixToolkit.Wpf enum, while CameraType comes from the domain model's
    /// motion-capture namespace.
    /// </summary>
    HelixToolkit.Wpf.CameraMode CameraMode { get; set; }
    MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.CameraTypeEnum CameraType { get; set; }
    bool IsOrthographicViewport { get; set; } // use this to set the orthographic view.
    /// <summary>
    /// These five flags each switch one camera interaction on or off: rotate, move, pan, zoom and
    /// field-of-view change.
    /// </summary>
    bool IsRotationEnabled { get; set; }
    bool IsMoveEnabled { get; set; }
    bool IsPanEnabled { get; set; }
    bool IsZoomEnabled { get; set; }
    bool IsChangeFieldOfViewEnabled { get; set; }
    /// <summary>
    /// Toggles for viewport aids and readouts, from the view cube and axes to frame rate and
    /// triangle count.
    /// </summary>
    bool ShowViewCube { get; set; }
    bool ShowCoordinateSystem { get; set; }
    bool ShowCameraInfo { get; set; }
    bool ShowCameraTarget { get; set; }
    bool ShowFrameRate { get; set; }
    bool ShowFieldOfView { get; set; }
    bool ShowTriangleCountInfo { get; set; }

    // Skeleton visibility
    bool ShowPlaneAxis { get; set; }
    bool ShowPlaneCenter { get; set; }
    bool ShowPoseKeyPoint { get; set; }
    /// <summary>
    /// Score and name display are flags of their own, separate from ShowPoseKeyPoint; this
    /// interface does not tie them together.
    /// </summary>
    bool ShowPoseKeyPointScore { get; set; }
    bool ShowPersonBoundingBox { get; set; }
    bool ShowPersonBoundingBoxMaxScore { get; set; }
    bool ShowPoseKeyPointName { get; set; }
    bool ShowCutoffKeypoints { get; set; }
}
