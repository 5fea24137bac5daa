// Implementation part of the [Reactive] partial properties of DataVisualsDebugSettingsVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using HelixToolkit.Wpf;
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.DataVisuals;

partial class DataVisualsDebugSettingsVM
{
    /// <summary>
    /// These setters only store and notify; none updates another flag, so IsOrthographicViewport
    /// and CameraMode can be set in any order.
    /// </summary>
    public partial bool IsOrthographicViewport { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// The only property here that is not a bool; its type is HelixToolkit's CameraMode enum.
    /// </summary>
    public partial CameraMode CameraMode { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// The interaction switches run from here through IsChangeFieldOfViewEnabled, and each toggles
    /// independently of the others.
    /// </summary>
    public partial bool IsRotationEnabled { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsMoveEnabled { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsPanEnabled { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsZoomEnabled { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsChangeFieldOfViewEnabled { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// From here to the end are the Show switches. Because bool equality decides change, setting
    /// true twice raises one notification.
    /// </summary>
    public partial bool ShowViewCube { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowCoordinateSystem { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowCameraInfo { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowCameraTarget { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowFrameRate { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowFieldOfView { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowTriangleCountInfo { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
