using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

namespace MelraLin.Collect.SensorPlate
{
    /// <summary>
    /// Only OK counts as success; every other type, including Skipped, is a failure.
    /// </summary>
    public class CalibrationResultInfo<TZeroValue>
    {
        public readonly TZeroValue MeasuredZeroLevel;
        public readonly bool Success;
        public readonly ZeroSetResultType Type;

        public CalibrationResultInfo(ZeroSetResultType type, TZeroValue measuredZeroLevel)
        {
            Success = type == ZeroSetResultType.OK;
            Type = type;
            MeasuredZeroLevel = measuredZeroLevel;
        }
    }
}
