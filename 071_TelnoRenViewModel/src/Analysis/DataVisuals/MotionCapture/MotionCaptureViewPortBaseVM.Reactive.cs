// Implementation part of the [Reactive] partial properties of MotionCaptureViewPortBaseVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System.Windows.Media.Media3D;
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

partial class MotionCaptureViewPortBaseVM
{
    /// <summary>
    /// Each setter stores the value in the property's compiler-provided backing field and raises
    /// PropertyChanged only when the new value differs from the stored one. Assigning the same
    /// value again notifies no binding.
    /// </summary>
    public partial bool OverlayIsMirrored { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool OverlayIsFlipped { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial double OverlayDeltaRotation { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowPoseKeyPoint { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowPoseKeyPointName { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowPersonBoundingBoxDashed { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowPoseKeyPointScore { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowPersonBoundingBox { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowPersonBoundingBoxMaxScore { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Unlike the others, this property is protected, so only this class and its subclasses can
    /// read or set it. Changes still raise PropertyChanged like the public ones.
    /// </summary>
    protected partial bool HasActiveVisuals { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Null is a valid value. Switching between null and a camera, or between two camera instances,
    /// raises PropertyChanged.
    /// </summary>
    public partial Camera? DefaultCamera { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
