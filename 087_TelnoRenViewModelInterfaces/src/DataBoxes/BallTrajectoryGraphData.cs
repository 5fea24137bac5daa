/*
 * Immutable bundle of a ball trajectory with its impact, playback position and total duration for
 * one graph.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.LaunchMonitor;

namespace TelnoRen.ViewModel.Interfaces.DataBoxes;

public readonly struct BallTrajectoryGraphData
{
    public readonly IReadOnlyList<BallTrajectoryPoint> BallTrajectory;
    public readonly TimeSpan Impact;
    public readonly TimeSpan PlaybackPosition;
    public readonly TimeSpan TotalDuration;

    public BallTrajectoryGraphData(IReadOnlyList<BallTrajectoryPoint>? ballTrajectory, TimeSpan playbackPosition, TimeSpan impact, TimeSpan totalDuration)
    {
        // A null trajectory becomes an empty array, so readers can enumerate BallTrajectory
        // without a null check when the struct is built here.
        BallTrajectory = ballTrajectory ?? Array.Empty<BallTrajectoryPoint>();
        PlaybackPosition = playbackPosition;
        Impact = impact;
        TotalDuration = totalDuration;
    }
}
