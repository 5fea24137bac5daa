/*
 * Mutable value type holding a current and a maximum frame rate, plus a readable ToString.
 */
namespace MelraLin.Video.Core
{
    public struct VideoStreamerStatistics
    {
        public double FrameRate;
        public double MaxFrameRate;

        public override string ToString() => $"VideoStreamerStatistics: FrameRate: {FrameRate}, MaxFrameRate: {MaxFrameRate}";
    }
}
