/*
 * Holds playback statistics for a video sink consumer as plain public fields, and ToString renders
 * them all on one line in declaration order, each with a label; some labels are shortened, so
 * AverageFrameRate prints as AvgFrameRate.
 */
using System;

namespace MelraLin.Video.Core
{
    public struct VideoSinkConsumerStatistics
    {
        public double AverageFrameRate;
        public int AverageSyncOffset;
        public int StdDevSyncOffset;
        public UInt32 FramesDrawn;
        public UInt32 FramesDropped;
        public Int32 Jitter;


        public override string ToString()
        {
            return $"VideoSinkConsumerStatistics: " +
                   $"AvgFrameRate: {AverageFrameRate}, " +
                   $"AvgSyncOffset: {AverageSyncOffset}, " +
                   $"StdDevSyncOffset: {StdDevSyncOffset}, " +
                   $"FramesDrawn: {FramesDrawn}, " +
                   $"FramesDropped: {FramesDropped}, " +
                   $"Jitter: {Jitter}";
        }
    }
}
