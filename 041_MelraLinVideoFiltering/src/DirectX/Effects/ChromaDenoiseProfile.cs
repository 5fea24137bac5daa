/*
 * Chroma denoise presets; Custom is first, so the default value is Custom.
 */
namespace MelraLin.Video.Filtering.DirectX.Effects;

enum ChromaDenoiseProfile
{
    Custom,
    Legacy,
    Preview,
    Low,
    Balanced,
    Medium,
    High,
    Strong,
    TexturePreserve,
}
