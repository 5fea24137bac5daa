namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

/// <summary>
/// Resource processors changes the shader resource before its passed to the <see cref="ShaderCompiler"/> instance
/// that builds <see cref="SharpDX.Direct3D11.VertexShader"/>, <see cref="SharpDX.Direct3D11.PixelShader"/> or
/// <see cref="SharpDX.Direct3D11.ComputeShader"/>.
/// </summary>
public class PassthroughShaderResourceProcessor : IShaderResourceProcessor
{
    /// <inheritdoc />
    public string ProcessShaderResource( string shaderResource )
    {
        // Returns the source unchanged, for shaders that need no preprocessing.
        return shaderResource;
    }
}
