/*
 * Two view-port flags, hit-test visibility and transparency, each readable as an
 * IObservableProperty and written through its own setter.
 */
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureViewPortModel : IDisposable
{
    IObservableProperty<bool> IsHitTestVisible { get; }
    void SetIsHitTestVisible(bool value);
    IObservableProperty<bool> IsTransparencyEnabled { get; }
    void SetIsTransparencyEnabled(bool value);
}
