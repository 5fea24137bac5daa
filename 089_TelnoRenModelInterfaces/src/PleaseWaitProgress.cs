/*
 * Mutable snapshot of a job's progress value and remaining time, reported through Progress<T>.
 */
using System;

namespace TelnoRen.Model.Interfaces;

public sealed class PleaseWaitProgress
{
    public PleaseWaitProgress(double progress, TimeSpan remainingTime)
    {
        Progress = progress;
        RemainingTime = remainingTime;
    }

    public double Progress { get; set; }

    public TimeSpan RemainingTime { get; set; }
}
