/*
 * Pairs one frame's detected markers with calibration state and an optional shared calibration
 * result; disposing releases only the frame's markers.
 */
using System;

using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.CV;

public sealed record DetectedArucos(
    IMarkersCurrentFrame CurrentFrame,
    CalibrationState CalibrationState,
    Ref<CameraIntrinsicsCalibrationResult>? CalibrationResult) : IDisposable
{

    public void Dispose()
    {
        CurrentFrame.Dispose();
    }
}
