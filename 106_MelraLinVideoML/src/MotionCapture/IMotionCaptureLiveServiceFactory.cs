/*
 * Creates a live motion capture service bound to one video source, the frame distributor that
 * feeds it, and a sport activity model.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Common;
using TelnoRen.Model.Interfaces.State;

namespace MelraLin.Video.ML.MotionCapture;

public interface IMotionCaptureLiveServiceFactory
{
    IMotionCaptureLiveService CreateMotionCaptureLiveService(
        VideoSource videoSource, 
        IVideoFrameDistributor videoFrameDistribution, 
        ISportActivityModel sportActivityModel);
}
