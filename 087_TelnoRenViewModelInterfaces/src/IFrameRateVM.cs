using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Frame rate of a video device as measured: frames per second the device reports and the rate
/// actually received, with the received and dropped frame counts. Null rates are not known yet.
/// </summary>
public interface IFrameRateVM : IReactiveObject, IDisposable
{
    int FramesDropped { get; }
    double? FramesPerSecondDevice { get; }
    double? FramesPerSecondReceived { get; }
    int FramesReceived { get; }
}
