/*
 * Pairs the overall calibration outcome with the individual calibration results gathered during
 * the run.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

namespace MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate
{
    public sealed record CalibrationResult(CalibrationEndedResult Result, IReadOnlyList<ICalibrationResult> CalibrationResults)
    {
        /// <summary>
        /// Skipped and Canceled count as success as well; any other CalibrationEndedResult value
        /// yields false.
        /// </summary>
        public bool Success => Result == CalibrationEndedResult.Success || Result == CalibrationEndedResult.Skipped || Result == CalibrationEndedResult.Canceled;
    }
}
