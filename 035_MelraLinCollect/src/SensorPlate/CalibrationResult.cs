/*
 * Bundles an overall calibration outcome with the per-device results and derives a success flag
 * from that outcome.
 */
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.Calibration;

namespace MelraLin.Collect.SensorPlate
{
    public class CalibrationResult
    {
        public readonly IReadOnlyCollection<ICalibrationResult> CalibrationResults;

        public readonly CalibrationEndedResult Result;
        public readonly bool Success;

        public CalibrationResult(CalibrationEndedResult result, IEnumerable<ICalibrationResult> calibrationResults)
        {
            Result = result;
            // Three outcomes count as success, so a run that saved no changes or saved only
            // default zeroing settings still reports Success.
            Success = result == CalibrationEndedResult.Success ||
                      result == CalibrationEndedResult.SuccessWithoutChangesSaved ||
                      result == CalibrationEndedResult.SuccessWithDefaultZeroingSettingsSaved;
            // Copies the input once, so later changes to the source sequence don't show up in this
            // result.
            CalibrationResults = calibrationResults.ToList().AsReadOnly();
        }
    }
}
