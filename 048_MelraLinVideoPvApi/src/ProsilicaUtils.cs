/*
 * Joins the two 32-bit halves of a camera counter and converts counts to TimeSpan ticks, at ten
 * million ticks per second.
 */
using System;

namespace MelraLin.Video.PvApi;

public static class ProsilicaUtils
{
    public static TimeSpan ParseCameraTimeHiLo(ulong timestampFrequency, uint timeStampValueHi, uint timeStampValueLo)
    {
        var timestamp = ((ulong)timeStampValueHi << 32) + timeStampValueLo;
        // With Hi 1, Lo 0 and frequency 1000000000, the count 4294967296 becomes 4.294967296
        // seconds, which truncates to 42949672 ticks.
        var seconds = timestamp / (double)timestampFrequency;
        return TimeSpan.FromTicks((long)(1e+007 * seconds));
    }
}
