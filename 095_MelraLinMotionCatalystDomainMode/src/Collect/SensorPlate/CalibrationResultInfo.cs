/*
 * Holds one zero-set outcome with the zero level measured, generic over TZeroValue so sensors with
 * different value shapes can share it.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

namespace MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate
{
    public sealed class CalibrationResultInfo<TZeroValue>
    {
        public readonly TZeroValue MeasuredZeroLevel;

        public readonly bool Success;

        public readonly ZeroSetResultType Type;

        public CalibrationResultInfo(ZeroSetResultType type, TZeroValue measuredZeroLevel)
        {
            // Success is derived once from the type: only ZeroSetResultType.OK gives true, and
            // every other type gives false.
            Success = type == ZeroSetResultType.OK;
            Type = type;
            MeasuredZeroLevel = measuredZeroLevel;
        }
    }
}
