/*
 * Event data for the end of a calibration run, holding the overall outcome and the per-device
 * results.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

namespace MelraLin.Collect.Core.Calibration;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public sealed class CalibrationEndedEventArgs(CalibrationEndedResult result, IReadOnlyList<ICalibrationResult>? results = null) : EventArgs
{
    public readonly CalibrationEndedResult Result = result;
    public readonly string Message = "";
    /// <summary>
    /// A null list becomes an empty one, so Results is never null.
    /// </summary>
    public readonly IReadOnlyList<ICalibrationResult> Results = results ?? [];
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
