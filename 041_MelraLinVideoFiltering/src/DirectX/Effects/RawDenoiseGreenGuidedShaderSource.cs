using MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Composes the PS source for <see cref="RawDenoiseGreenGuided"/>. The only
/// compile-time switch is luma gating.
/// </summary>
internal sealed class RawDenoiseGreenGuidedShaderSource : ShaderSourceEmbeddedResource
{
    private readonly bool _useLumaGating;

    public RawDenoiseGreenGuidedShaderSource(bool useLumaGating, string shaderSourceName, string functionName)
        : base(shaderSourceName, functionName) => _useLumaGating = useLumaGating;

    public override string GetShader()
    {
        var baseShader = base.GetShader();

        if (!_useLumaGating)
        {
            return baseShader;
        }

        // The define is prepended ahead of the shader text so it is in effect before any code that
        // tests it; without gating the resource is compiled unchanged.
        return "#define USE_LUMA_GATING 1\n\n" + baseShader;
    }
}
