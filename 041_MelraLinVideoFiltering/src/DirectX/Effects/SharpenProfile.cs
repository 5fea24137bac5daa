/*
 * Sharpen presets; Custom is first, so the default value is Custom.
 */
namespace MelraLin.Video.Filtering.DirectX.Effects;

enum SharpenProfile
{
    Custom,
    Legacy,
    Low,
    Medium,
    High,
    Strong,
    Crisp,
    Safe,
    StrongPlus,
    Turbo,
}
