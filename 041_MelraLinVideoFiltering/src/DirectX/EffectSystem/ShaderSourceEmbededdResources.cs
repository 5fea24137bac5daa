/*
 * Two shader-source kinds over embedded resources whose entry point defaults to "PS" for pixel
 * shaders and "VS" for vertex shaders.
 */
namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public sealed class PixelShaderSourceEmbeddedResource(
    string shaderResourceName,
    string shaderFunctionName = "PS") : ShaderSourceEmbeddedResource(shaderResourceName, shaderFunctionName);

public sealed class VertexShaderSourceEmbeddedResource(
    string shaderResourceName,
    string shaderFunctionName = "VS") : ShaderSourceEmbeddedResource(shaderResourceName, shaderFunctionName);
