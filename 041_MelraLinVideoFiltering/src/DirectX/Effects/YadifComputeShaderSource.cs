using MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Shader source for YADIF compute shader.
/// </summary>
internal sealed class YadifComputeShaderSource : ShaderSourceEmbeddedResource
{
    /// <summary>
    /// Every YADIF variant loads from the same embedded HLSL file; only the entry point name
    /// changes.
    /// </summary>
    public YadifComputeShaderSource(string shaderFunctionName)
        : base("DirectX.Effects.Yadif.hlsl", shaderFunctionName)
    {
    }
}
