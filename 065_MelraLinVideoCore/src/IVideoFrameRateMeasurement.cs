/*
 * Publishes frame counts and frame rates, device-reported and received, as observables; either
 * rate may be null.
 */
using System;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core;

public interface IVideoFrameRateMeasurement
{
    IObservable<int> FramesDropped { get; }
    IObservable<double?> FramesPerSecondDevice { get; }
    IObservable<double?> FramesPerSecondReceived { get; }
    IObservable<int> FramesReceived { get; }
}
