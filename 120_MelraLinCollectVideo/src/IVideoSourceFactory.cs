/*
 * Builds a VideoSource from its identifier; the connectivity model inherits this contract.
 */
using MelraLin.Collect.Core.Video;


namespace MelraLin.Collect.Video;

public interface IVideoSourceFactory
{
    VideoSource CreateVideoSource(VideoSourceIdentifier id);
}
