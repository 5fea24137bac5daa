/*
 * Supplies shader text with its source name and function name.
 */
namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IShaderSource
{
    string SourceName { get; }

    string GetShader();

    string ShaderFunctionName { get; }
}
