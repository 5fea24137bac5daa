/*
 * Plain container for a video's duration, time resolution, frame rate and frame count; nothing is
 * computed here.
 */
using System;

namespace MelraLin.Collect.Core.Video;

public class VideoSourceFrameStatistics
{
    public TimeSpan Duration { get; set; }
    public TimeSpan Resolution { get; set; }
    public double FrameRate { get; set; }
    public int TotalFrames { get; set; }
}
