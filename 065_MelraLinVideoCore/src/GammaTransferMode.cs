/*
 * Five transfer curve modes; Srgb is the zero default.
 */
namespace MelraLin.Video.Core;

public enum GammaTransferMode
{
    Srgb,
    Rec709,
    PowerLaw,
    Linear,
    GammaSrgb1of8,
}
