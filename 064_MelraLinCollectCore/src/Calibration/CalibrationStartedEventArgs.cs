/*
 * Event data carrying a CancellationTokenSource handed in by whoever raises the event.
 */
using System;
using System.Threading;

namespace MelraLin.Collect.Core.Calibration;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public class CalibrationStartedEventArgs : EventArgs
{
    /// <summary>
    /// This is a reference to the source itself, so calling Cancel on it signals every token taken
    /// from it.
    /// </summary>
    public readonly CancellationTokenSource CancellationTokenSource;

    public CalibrationStartedEventArgs(CancellationTokenSource cancellationTokenSource)
    {
        CancellationTokenSource = cancellationTokenSource;
    }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
