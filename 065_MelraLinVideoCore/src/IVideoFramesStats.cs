/*
 * Timing statistics over a captured frame sequence: average rates and frame intervals with and
 * without gaps, duration, maximum fluctuation, variance and standard deviation, each
 * frame-to-frame interval, an analysis text and an optional warning.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core;

public interface IVideoFramesStats
{
    string Analysis { get; }
    double AverageFrameRate { get; }
    double AverageFrameRateWithoutGaps { get; }
    TimeSpan AverageTimeBetweenFrames { get; }
    TimeSpan AverageTimeBetweenFramesWithoutGaps
    {
        get;
    }
    TimeSpan Duration { get; } // will exceed TimeIntervalToCapture on "OhSh!t" moments
    TimeSpan MaxTimeForFrameFluctuation
    {
        get;
    }
    double StandardDeviation { get; }
    List<TimeSpan> TimeBetweenFrames { get; }
    double Variance { get; }
    string? Warning { get; }
}
