using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.Video;

public interface IHardwareSystemConnectivityServiceVideo : IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress>, IDisposable
{

    /// <summary>
    /// Builds a source for the identifier; UpdateVideoSourceAsync persists later edits.
    /// </summary>
    VideoSource CreateVideoSource(VideoSourceIdentifier identifier);

    /// <summary>
    /// For updating simple properties, like the video source name.
    /// <param name="deepUpdate">Also recalculate contraint files and other stuff,
    /// requires an "online" video source.</param> 
    /// </summary>
    Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate);
}
