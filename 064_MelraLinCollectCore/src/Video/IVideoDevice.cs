using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Video.Core;
using ReactiveUI;
using Splat;
using IVideoError = MelraLin.MotionCatalyst.DomainModel.Video.IVideoError;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Equality lets devices be matched and deduplicated in collections.
/// </summary>
public interface IVideoDevice : IReactiveObject, IEnableLogger, IEquatable<IVideoDevice>
{

    // Not Fail-first (results pattern) errors that should stop the operation.
    IVideoError VideoError { get; }
    /// <summary>
    /// When true, VideoError describes the failure and the operation should stop.
    /// </summary>
    bool HasVideoError { get; }
    VideoSource VideoSource { get; }
    bool IsOpen { get; }
    bool IsBuffering { get; }
    /// <summary>
    /// Reports 0 while not measuring.
    /// </summary>
    IVideoFrameRateMeasurement FrameRate { get; } // 0 if not measuring
    /// <summary>
    /// Only locks the UI; calls are not queued while busy.
    /// </summary>
    bool IsBusy { get; } // Used for UI lock, not queued operations
    /// <summary>
    /// Null until a format is active or when it cannot be reported.
    /// </summary>
    ImagePixelFormatEnum? ActivePixelFormat { get; }
    IPixelFormatSelector PixelFormatSelector { get; }
    IVideoSourceConfigurator GetConfig();
    Task OpenAsync();
    Task CloseAsync();
    /// <summary>
    /// Disposing the returned scope ends streaming; sinks receive frames until then.
    /// </summary>
    Task<IVideoDeviceStartScope> StartAsync(TimeSpan bufferingTime, IReadOnlyList<IVideoSink> videoSinks, CancellationToken ct = default);
    /// <summary>
    /// Restarts to bless configuration changes and to get correct buffering duration. 
    /// Should reconnect to last STREAM mode, if it was already running,
    /// otherwise connect to LIVE feed (check).
    /// </summary>
    Task RestartAsync(TimeSpan bufferingTime);
    /// <summary>
    /// Stops streaming; CloseAsync releases the device afterwards.
    /// </summary>
    Task StopAsync();
}
