/*
 * Reads an image's acquisition time with GetImageTime and builds a DateTime from its year, month,
 * day, hour, minute, second and millisecond.
 */
using System;
using HalconDotNet;

namespace MelraLin.Video.Halcon.Extensions;

public static class HImageExtensions
{
    public static DateTime GetTime(this HObject image)
    {
        HOperatorSet.GetImageTime(image,
            out HTuple timeMillisecond,
            out HTuple timeSecond,
            out HTuple timeMinute,
            out HTuple timeHour,
            out HTuple timeDay,
            out HTuple timeDayOfYear,
            out HTuple timeMonth,
            out HTuple timeYear);

        // Each HTuple output converts implicitly to int. The result has Kind Unspecified, and an
        // out-of-range component makes the constructor throw.
        return new DateTime(timeYear,
            timeMonth,
            timeDay,
            timeHour,
            timeMinute,
            timeSecond,
            timeMillisecond);
    }
}
