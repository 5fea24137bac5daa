/*
 * Immutable saturation setting whose factor defaults to 1.3.
 */
namespace MelraLin.Video.Core;

public sealed record VideoColorSaturationFilter(double Saturation = 1.3);
