using System;

namespace TelnoRen.Utilities.Extensions
{
    /// <summary>
    /// Short names for time spans of whole seconds and milliseconds, called as
    /// TimeExtensions.s(3) or TimeExtensions.ms(50). They are plain static methods, not extension
    /// methods, so they do not compete with the 3.s() extensions of MelraLin.Utils.
    /// </summary>
    public static class TimeExtensions
    {
        public static TimeSpan s(int seconds)
        {
            return TimeSpan.FromSeconds(seconds);
        }

        public static TimeSpan ms(int milliseconds)
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }
    }
}
