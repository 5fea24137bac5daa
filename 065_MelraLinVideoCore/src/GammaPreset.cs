/*
 * Six gamma presets; Srgb is the zero default.
 */
namespace MelraLin.Video.Core;

public enum GammaPreset
{
    Srgb,
    Rec709,
    PowerLaw125,
    PowerLaw16,
    PowerLaw22,
    CustomPowerLaw
}
