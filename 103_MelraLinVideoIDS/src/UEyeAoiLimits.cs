/*
 * Holds an area-of-interest size range with its increment, plus the minimum position and the
 * position increment.
 */
namespace MelraLin.Video.IDS;

using static MelraLin.Video.IDS.Interop.uEye;

internal readonly record struct UEyeAoiLimits(
  IS_SIZE_2D SizeMin,
  IS_SIZE_2D SizeMax,
  IS_SIZE_2D SizeInc,
  IS_POINT_2D PosMin,
  IS_POINT_2D PosInc);
