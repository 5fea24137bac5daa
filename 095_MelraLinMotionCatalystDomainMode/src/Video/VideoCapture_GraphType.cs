/*
 * Two DirectShow enums: how a media type connection is chosen, and a graph's run state.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    public enum DirectShowMediaTypeConnectionEum
    {
        Default,
        CustomIndex,
        Custom,
        Automatic,
    }

    public enum GraphStateEnum
    {
        Null,
        Stopped,
        Paused,
        Running
    }
}
