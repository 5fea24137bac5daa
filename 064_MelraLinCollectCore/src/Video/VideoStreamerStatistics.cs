/*
 * Pairs a streamer's measured frame rate with its maximum frame rate.
 */
namespace MelraLin.Collect.Core.Video
{
    public readonly record struct VideoStreamerStatistics(double FrameRate, double MaxFrameRate);
}
