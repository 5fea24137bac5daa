/*
 * Contract for compiling shader source into bytecode for a given profile, preprocessed text and
 * compiler flags.
 */
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.D3DCompiler;

namespace MelraLin.Video.Filtering.DirectX;

public interface IShaderCompiler
{
    byte[] GetBytecode(IShaderSource vertexShaderSource, string profile, string shaderProcessed, ShaderFlags shaderFlags);
}
