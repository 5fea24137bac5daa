/*
 * Pass contracts: a base pass with an optional background colour and an output texture, a custom
 * pass that renders itself on a device context, and Direct3D 11 shader passes exposing shaders,
 * vertex system, sampler, constant buffers and render targets, extended with shader resource and
 * unordered access views.
 */
using SharpDX.Mathematics.Interop;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IEffectPass : IDisposable
{
    public RawColor4? RenderBackground { get; }

    public IEffectTexture Output { get; }
}

public interface IEffectPassCustom : IEffectPass
{
    void Render(SharpDX.Direct3D11.DeviceContext deviceContext);
}

public interface IEffectPassDxShader : IEffectPass
{
    SharpDX.Direct3D11.PixelShader? PixelShader { get; }

    SharpDX.Direct3D11.VertexShader? VertexShader { get; }

    SharpDX.Direct3D11.ComputeShader? ComputeShader { get; }

    IVertexSystem VertexSystem { get; }

    SharpDX.Direct3D11.SamplerState SamplerState { get; }

    public IShaderBuffer[] PixelShaderConstantBuffers { get; }

    public IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public IShaderBuffer[] ComputeShaderConstantBuffers { get; }

    public SharpDX.Direct3D11.RenderTargetView[] RenderTargets { get; }
}

/// <summary>
/// PixelShader, VertexShader, VertexSystem, SamplerState and RenderTargets repeat members of
/// IEffectPassDxShader with the same types, hiding the inherited ones; a single public
/// implementation satisfies both, but explicit implementations must be written for each interface.
/// </summary>
public interface IEffectPassDxShaderWithInputResources : IEffectPassDxShader
{
    SharpDX.Direct3D11.PixelShader? PixelShader { get; }

    SharpDX.Direct3D11.VertexShader? VertexShader { get; }

    IVertexSystem VertexSystem { get; }

    SharpDX.Direct3D11.SamplerState SamplerState { get; }

    // these methods might be expensive to call
    public SharpDX.Direct3D11.ShaderResourceView[] PixelShaderResources { get; }

    public SharpDX.Direct3D11.ShaderResourceView[] VertexShaderResources { get; }

    public SharpDX.Direct3D11.ShaderResourceView[] ComputeShaderResources { get; }

    public SharpDX.Direct3D11.UnorderedAccessView[] ComputeShaderUnorderedAccessViews { get; }

    public SharpDX.Direct3D11.RenderTargetView[] RenderTargets { get; }
}
