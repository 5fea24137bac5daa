/*
 * Fits a requested area of interest to camera limits. Width and height are clamped to their
 * min–max range and passed through RoundDownToDivisibleBy with the size increment. X and Y are
 * then treated the same way, with the room left beside the fitted size as their upper bound.
 */
namespace MelraLin.Video.IDS;

using System;
using static MelraLin.Video.IDS.Interop.uEye;
using Utils.Extensions;
using Utils.Math;

internal static class UEyeAoi
{
  public static IS_RECT FitToCamera(IS_RECT requested, in UEyeAoiLimits limits)
  {
    IS_RECT rect = requested;

    rect.s32Width = FitSize(rect.s32Width, limits.SizeMin.s32Width, limits.SizeMax.s32Width, limits.SizeInc.s32Width);
    rect.s32Height = FitSize(rect.s32Height, limits.SizeMin.s32Height, limits.SizeMax.s32Height,
      limits.SizeInc.s32Height);

    // Offsets use the already fitted size, so size must be fitted first: a width of 1000 on a 1280
    // maximum allows X up to 280.
    rect.s32X = FitOffset(rect.s32X, limits.PosMin.s32X, limits.SizeMax.s32Width - rect.s32Width, limits.PosInc.s32X);
    rect.s32Y = FitOffset(rect.s32Y, limits.PosMin.s32Y, limits.SizeMax.s32Height - rect.s32Height, limits.PosInc.s32Y);

    return rect;
  }

  private static int FitSize(int value, int min, int max, int inc)
  {
    // A zero or negative increment is treated as 1, and the outer Max keeps the result from
    // falling below min.
    return System.Math.Max(min, MathUtils.RoundDownToDivisibleBy(value.Clamp(min, max), System.Math.Max(1, inc)));
  }

  private static int FitOffset(int value, int min, int max, int inc)
  {
    // The inner Max keeps the clamp range valid when the size fills the sensor and the room left
    // is below PosMin.
    return System.Math.Max(min,
      MathUtils.RoundDownToDivisibleBy(value.Clamp(min, System.Math.Max(min, max)), System.Math.Max(1, inc)));
  }
}
