/*
 * Pairs a zero-set outcome type with, in the generic subclass, the zero level that was determined;
 * both are fixed at construction.
 */
namespace MelraLin.Collect.Core.Calibration
{
    public class ZeroSetResult
    {
        public readonly ZeroSetResultType ResultType;

        public ZeroSetResult(ZeroSetResultType resultType)
        {
            ResultType = resultType;
        }
    }

    public class ZeroSetResult<TZeroLevel> : ZeroSetResult
    {
        public readonly TZeroLevel ZeroLevel;

        public ZeroSetResult(ZeroSetResultType resultType, TZeroLevel zeroLevel)
            : base(resultType)
        {
            ZeroLevel = zeroLevel;
        }
    }
}
