using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Video.Common;


namespace MelraLin.Collect.Video;

/// <summary>
/// Combines device connectivity, streamer creation and VideoSource creation for cameras keyed by
/// VideoSourceIdentifier.
/// </summary>
public interface IVideoDeviceConnectivityModel :
    IDeviceConnectivity<VideoSourceIdentifier>,
    IStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer>,
    IVideoSourceFactory
{
    /// <summary>
    ///  Gets a list of errors that have occurred during capture or other operations
    ///  that IVideoSourceService is capable of producting.
    /// </summary>
    IObservableList<VideoError> Errors { get; }

    /// <summary>
    ///  Gets a list of warnings that have occurred during capture or other operations
    ///  that IVideoSourceService is capable of producing.
    /// </summary>
    IObservableList<VideoError> Warnings { get; }

    /// <summary>
    ///  Checks if the device service is available on the current system.
    /// </summary>
    bool CheckIsAvailable(VideoSourceTypeEnum vs);

    /// <summary>
    ///  Updates the video source with the latest information from the video source.
    /// </summary>
    Task UpdateVideoSourceAsync(VideoSource videoSource);
}
