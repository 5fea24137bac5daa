/*
 * Returns the fallback color space only when the value is UNSPECIFIED; an explicitly set value is
 * kept.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Video;

public static class ColorSpaceExtensions
{
    public static ColorSpace IfUnspecified(this ColorSpace v, ColorSpace n) => v == ColorSpace.UNSPECIFIED ? n : v;
}
