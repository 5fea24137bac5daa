using MelraLin.DomainModel.Video;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// A hardware system of video sources: connectivity, initialization and streamers.
/// </summary>
public interface IHardwareSystemVideo : IHardwareSystemStreamer<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress, IVideoSourceStreamer>
{
}
