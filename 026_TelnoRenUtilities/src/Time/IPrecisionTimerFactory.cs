/*
 * Creates a precision timer that ticks at the given period.
 */
using System;

namespace TelnoRen.Utilities.Time
{
    public interface IPrecisionTimerFactory
    {
        IPrecisionTimerObs Create(TimeSpan period);
    }
}
