/*
 * The base class holds only the outcome type, and the generic subclass adds a zero level of any
 * type, so callers can check the outcome without knowing that type.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

public class ZeroSetResult
{
    public readonly ZeroSetResultType ResultType;

    public ZeroSetResult(ZeroSetResultType resultType)
    {
        ResultType = resultType;
    }
}

public sealed class ZeroSetResult<TZeroLevel> : ZeroSetResult
{
    public readonly TZeroLevel ZeroLevel;

    public ZeroSetResult(ZeroSetResultType resultType, TZeroLevel zeroLevel) : base(resultType)
    {
        ZeroLevel = zeroLevel;
    }
}
