/*
 * Wraps an NIDeviceErrorType as a value compared only by that type, with the enum's integer as
 * hash code. NIDeviceException carries no data.
 */
using System;

namespace MelraLin.Collect.NI;

public struct NIDeviceError : IEquatable<NIDeviceError>
{
    public readonly NIDeviceErrorType ErrorType;

    public NIDeviceError(NIDeviceErrorType invalidConfigurationDeviceSerials)
    {
        ErrorType = invalidConfigurationDeviceSerials;
    }

    public bool Equals(NIDeviceError other)
    {
        return ErrorType == other.ErrorType;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        // A null or a boxed value of another type compares unequal.
        return obj is NIDeviceError d && Equals(d);
    }

    public override int GetHashCode()
    {
        return (int)ErrorType;
    }
}

public class NIDeviceException : Exception
{
    public NIDeviceException()
    { }
}
