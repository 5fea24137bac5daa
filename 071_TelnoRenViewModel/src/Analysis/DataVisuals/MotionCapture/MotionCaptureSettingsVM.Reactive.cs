// Implementation part of the [Reactive] partial properties of MotionCaptureSettingsVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

partial class MotionCaptureSettingsVM
{
    public partial bool IsInPlayback { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsProcessing { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string MocapStatusText { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsMissingCameraCalibration { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial ViewPort ViewPortToProcess { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsErrorPopupToggleChecked { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsCameraListVisiblePlayback { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
