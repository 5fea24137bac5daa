using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// Builds the device of a video source; every device streams through the camera connectivity
/// model, which hands the request to the camera integration of the source's type.
/// </summary>
public sealed class VideoDeviceModelDeviceFactory(
    IVideoDeviceConnectivityModel videoDeviceConnectivityModel,
    IPrecisionClockFactory clockFactory,
    ISchedulers schedulers
) : IVideoDeviceModelDeviceFactory
{
    private readonly IVideoDeviceConnectivityModel _videoDeviceConnectivityModel =
        videoDeviceConnectivityModel ?? throw new ArgumentNullException(nameof(videoDeviceConnectivityModel));

    private readonly IPrecisionClockFactory _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));

    private readonly ISchedulers _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

    public IVideoDeviceModelDevice Create(VideoSource videoSource)
    {
        return new VideoDeviceModelDevice(videoSource, new ConnectivityStreamerFactory(_videoDeviceConnectivityModel), _clockFactory, _schedulers);
    }

    /// <summary>
    /// The connectivity model serves streamers through the domain-model streamer factory
    /// interface, while the device asks through the collect-core one of the same shape.
    /// </summary>
    private sealed class ConnectivityStreamerFactory(IVideoDeviceConnectivityModel connectivityModel)
        : MelraLin.Collect.Core.IStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer>
    {
        public IVideoSourceStreamer TryCreateStreamer(VideoSourceIdentifier value) => connectivityModel.TryCreateStreamer(value);
    }
}
