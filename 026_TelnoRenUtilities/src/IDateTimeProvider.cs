/*
 * Injectable source of the current date and time.
 */
using System;

namespace TelnoRen.Utilities
{
    public interface IDateTimeProvider
    {
        DateTime GetNow();
    }
}
