/*
 * Defines three single-draw pixel shader passes for the guided base filter, each compiled from the
 * same embedded HLSL file with the shared "VS" vertex entry and its own pixel entry (PS_LUMA,
 * PS_LUMASQ, PS_COEFFS). The constructor fixes the shader entry points, the constant buffers and a
 * linear sampler. SetInputOutput binds the source views, one render target and a full-screen
 * vertex system. The base class reads these through the overridden properties, so SetInputOutput
 * must run before a pass is drawn. GuidedBaseCoeffsPass differs only in taking two sources.
 */
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using Color = SharpDX.Color;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Renders the source through the PS_LUMA entry; GuidedBase points its output at the scratch
/// guidance texture that later passes read.
/// </summary>
internal sealed class GuidedBaseLumaPass : EffectSinglePassDxShader, IEffectSimple
{
    public GuidedBaseLumaPass(Ref<Device> device,
                              IShaderCompiler compiler,
                              IShaderBuffer[] constantBuffers)
        : base(device, compiler,
               new PixelShaderSourceEmbeddedResource(ShaderName, "PS_LUMA"),
               new VertexShaderSourceEmbeddedResource(ShaderName, "VS"))
    {
        // The same buffer array is bound to both shader stages, so vertex and pixel shaders see
        // identical slots; GuidedBase supplies the environment buffer first and the parameter
        // buffer second.
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        // Linear filtering with clamp on U and V makes samples past the edges repeat the edge
        // texels instead of wrapping to the opposite side of the frame.
        SamplerState = new SamplerState(device.Value, new SamplerStateDescription
        {
            Filter = Filter.MinMagMipLinear,
            AddressU = TextureAddressMode.Clamp,
            AddressV = TextureAddressMode.Clamp,
            AddressW = TextureAddressMode.Wrap,
            BorderColor = Color.Red,
            ComparisonFunction = Comparison.Never,
            MinimumLod = 0,
            MaximumLod = float.MaxValue
        });
        // Until SetInputOutput runs, both formats report RGB24.
        _fmtIn = _fmtOut = new(MelraLin.Video.Core.ImagePixelFormatEnum.RGB24);
    }
    private const string ShaderName = "DirectX.Effects.GuidedBase.hlsl";
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    private IEffectTexture? _output;
    private MelraLin.Video.Core.ImageFormat _fmtIn, _fmtOut;
    private ShaderResourceView[]? _srvs;
    private RenderTargetView[]? _rtv;
    private VertexSystemFullScreenPosUv? _vs;

    /// <summary>
    /// These overrides expose the bindings last set by SetInputOutput, so they are null before the
    /// first call; vertex shader resources are always null.
    /// </summary>
    public override ShaderResourceView[]? PixelShaderResources => _srvs;
    public override RenderTargetView[]? RenderTargets => _rtv;
    public override IVertexSystem? VertexSystem => _vs;
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override SamplerState? SamplerState { get; protected set; }

    public override MelraLin.Video.Core.ImageFormat InputFormat => _fmtIn;
    public override MelraLin.Video.Core.ImageFormat OutputFormat => _fmtOut;

    public IEffectTexture? Output => _output;

    public void SetInputOutput(IEffectTexture src, IEffectTexture dst)
    {
        var w = src.Texture.Description.Width;
        var h = src.Texture.Description.Height;

        // The vertex system is built once, sized from the first source; later calls reuse that
        // instance even when the source size changes.
        _vs ??= new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, new(w, h));
        // The null-forgiving operators mean a missing shader resource or render target is not
        // checked here.
        _srvs = [src.ShaderResource!];
        _rtv = [dst.RenderTarget!];
        _output = dst;

        // Pixel format follows the input texture format
        var px = src.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
                    ? MelraLin.Video.Core.ImagePixelFormatEnum.RGBA32
                    : MelraLin.Video.Core.ImagePixelFormatEnum.RGB24;
        // Input and output formats always match: a R16G16B16A16_Float source reports RGBA32, and
        // any other format, for example R8G8B8A8_UNorm, reports RGB24.
        _fmtIn = _fmtOut = new(px);
    }

    /// <summary>
    /// Releases the vertex system and the sampler this pass created, then lets the base class
    /// release what it owns.
    /// </summary>
    public override void Dispose()
    {
        _vs?.Dispose();
        SamplerState?.Dispose();
        base.Dispose();
    }

}

/// <summary>
/// Same structure as the luma pass but with the PS_LUMASQ entry; GuidedBase directs its output to
/// the scratch texture that the squared-luma blur reads.
/// </summary>
internal sealed class GuidedBaseLumaSqPass : EffectSinglePassDxShader, IEffectSimple
{
    public GuidedBaseLumaSqPass(Ref<Device> device,
                                IShaderCompiler compiler,
                                IShaderBuffer[] constantBuffers)
        : base(device, compiler,
               new PixelShaderSourceEmbeddedResource(ShaderName, "PS_LUMASQ"),
               new VertexShaderSourceEmbeddedResource(ShaderName, "VS"))
    {
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = new SamplerState(device.Value, new SamplerStateDescription
        {
            Filter = Filter.MinMagMipLinear,
            AddressU = TextureAddressMode.Clamp,
            AddressV = TextureAddressMode.Clamp,
            AddressW = TextureAddressMode.Wrap,
            BorderColor = Color.Red,
            ComparisonFunction = Comparison.Never,
            MinimumLod = 0,
            MaximumLod = float.MaxValue
        });
        _fmtIn = _fmtOut = new(MelraLin.Video.Core.ImagePixelFormatEnum.RGB24);
    }

    private const string ShaderName = "DirectX.Effects.GuidedBase.hlsl";
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    private IEffectTexture? _output;
    private MelraLin.Video.Core.ImageFormat _fmtIn, _fmtOut;
    private ShaderResourceView[]? _srvs;
    private RenderTargetView[]? _rtv;
    private VertexSystemFullScreenPosUv? _vs;

    public override ShaderResourceView[]? PixelShaderResources => _srvs;
    public override RenderTargetView[]? RenderTargets => _rtv;
    public override IVertexSystem? VertexSystem => _vs;
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override SamplerState? SamplerState { get; protected set; }

    public override MelraLin.Video.Core.ImageFormat InputFormat => _fmtIn;
    public override MelraLin.Video.Core.ImageFormat OutputFormat => _fmtOut;

    public IEffectTexture? Output => _output;

    public void SetInputOutput(IEffectTexture src, IEffectTexture dst)
    {
        var w = src.Texture.Description.Width;
        var h = src.Texture.Description.Height;

        // Created once from the first source size, as in the luma pass.
        _vs ??= new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, new(w, h));
        _srvs = [src.ShaderResource!];
        _rtv = [dst.RenderTarget!];
        _output = dst;

        var px = src.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
                    ? MelraLin.Video.Core.ImagePixelFormatEnum.RGBA32
                    : MelraLin.Video.Core.ImagePixelFormatEnum.RGB24;
        _fmtIn = _fmtOut = new(px);
    }

    public override void Dispose()
    {
        _vs?.Dispose();
        SamplerState?.Dispose();
        base.Dispose();
    }
}

// (meanI, meanII) -> (a,b) per-pixel
internal sealed class GuidedBaseCoeffsPass : EffectSinglePassDxShader, IEffectSimple
{
    /// <summary>
    /// Compiles the PS_COEFFS entry; GuidedBase feeds it the two blurred means and writes the
    /// per-pixel coefficients into a scratch texture.
    /// </summary>
    public GuidedBaseCoeffsPass(Ref<Device> device,
                                IShaderCompiler compiler,
                                IShaderBuffer[] constantBuffers)
        : base(device, compiler,
               new PixelShaderSourceEmbeddedResource(ShaderName, "PS_COEFFS"),
               new VertexShaderSourceEmbeddedResource(ShaderName, "VS"))
    {
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = new SamplerState(device.Value, new SamplerStateDescription
        {
            Filter = Filter.MinMagMipLinear,
            AddressU = TextureAddressMode.Clamp,
            AddressV = TextureAddressMode.Clamp,
            AddressW = TextureAddressMode.Wrap,
            BorderColor = Color.Red,
            ComparisonFunction = Comparison.Never,
            MinimumLod = 0,
            MaximumLod = float.MaxValue
        });
        _fmtIn = _fmtOut = new(MelraLin.Video.Core.ImagePixelFormatEnum.RGB24);
    }

    private const string ShaderName = "DirectX.Effects.GuidedBase.hlsl";
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    private IEffectTexture? _output;
    private MelraLin.Video.Core.ImageFormat _fmtIn, _fmtOut;
    private ShaderResourceView[]? _srvs;
    private RenderTargetView[]? _rtv;
    private VertexSystemFullScreenPosUv? _vs;

    public override ShaderResourceView[]? PixelShaderResources => _srvs;
    public override RenderTargetView[]? RenderTargets => _rtv;
    public override IVertexSystem? VertexSystem => _vs;
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override SamplerState? SamplerState { get; protected set; }

    public override MelraLin.Video.Core.ImageFormat InputFormat => _fmtIn;
    public override MelraLin.Video.Core.ImageFormat OutputFormat => _fmtOut;

    public IEffectTexture? Output => _output;

    // meanI + meanII -> packed (a,b)
    public void SetInputOutput(IEffectTexture src1, IEffectTexture src2, IEffectTexture dst)
    {
        // The draw size is taken from the first source only; the second source is assumed to match
        // it.
        var w = src1.Texture.Description.Width;
        var h = src1.Texture.Description.Height;

        _vs ??= new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, new(w, h));
        // Views bind in argument order, slot 0 from src1 and slot 1 from src2, so callers must
        // pass the luma mean first and the squared-luma mean second.
        _srvs = [src1.ShaderResource!, src2.ShaderResource!];
        _rtv = [dst.RenderTarget!];
        _output = dst;

        // The format is decided by src1 alone; src2's format is not inspected.
        var px = src1.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
                    ? MelraLin.Video.Core.ImagePixelFormatEnum.RGBA32
                    : MelraLin.Video.Core.ImagePixelFormatEnum.RGB24;
        _fmtIn = _fmtOut = new(px);
    }

    /// <summary>
    /// Disposes the vertex system and sampler before the base class cleanup.
    /// </summary>
    public override void Dispose()
    {
        _vs?.Dispose();
        SamplerState?.Dispose();
        base.Dispose();
    }
}
