using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Interfaces.Capture;

/// <summary>
/// Buffers device data, then cuts a capture out of the buffer when triggered.
/// </summary>
public interface ICaptureModel : IDisposable
{
    IPrecisionClockFactory ClockFactory { get; }

    /// <summary>
    /// 0-1 percent complete
    /// </summary>
    IObservable<double> FillBufferProgress { get; }

    /// <summary>
    /// Time remaining to complete the buffer
    /// </summary>
    IObservable<TimeSpan> FillBufferDurationRemaining { get; }

    /// <summary>
    /// Current state of the capture model, readable without blocking.
    /// </summary>
    INonBlockingObservable<CaptureModelState> CurrentState { get; }
    /// <summary>
    /// Live list of the sources that feed the buffer.
    /// </summary>
    IObservableList<ICaptureModelSource> CaptureSources { get; }

    /// <summary>
    /// Gets the QualisysRtClientModel. Null if no Qualisys source is configured.
    /// </summary>
    IQualisysRtClientModel QualisysRtClientModel { get; }

    Task StartBufferingAsync();
    Task StopBufferingAsync();
    /// <summary>
    /// Returns null when no capture interval could be produced; with a null trigger time, the
    /// trigger time is left to the implementation.
    /// </summary>
    Task<CaptureDataInterval?> TryStartCaptureAsync(TimeSpan? triggerTime);
    Task CaptureFinishedAsync();
}
