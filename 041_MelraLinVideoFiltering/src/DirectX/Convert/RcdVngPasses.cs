/*
 * Defines three full-screen pixel-shader stages of the RCD-VNG demosaic: VNG4 interpolation,
 * chroma median and Scharr. Each stage compiles its own pixel entry point from the same embedded
 * HLSL file, together with the shared VS vertex entry. The converter builds each stage with its
 * constant buffers and sampler and then calls SetInputOutput. That call creates the full-screen
 * vertex system on first use and binds one input view and one render target. The three classes
 * have the same shape and differ only in the entry point and parameter names.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using F = MelraLin.MotionCatalyst.DomainModel.Video.ColorRange;
using S = MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace;

namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// Pixel-shader passes used only by the RCD-VNG demosaic. Each pass has
/// its own input and output textures.
/// </summary>
internal sealed class RcdVngChromaMedianPass : EffectSinglePassDxShader, IEffectPassDxShaderWithInputResources
{
    /// <summary>
    /// The three passes use the same embedded resource, and the pixel entry point passed to the
    /// base constructor selects the stage.
    /// </summary>
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCDVNG.hlsl";

    /// <summary>
    /// These declared formats are fixed here and do not follow the textures actually bound in
    /// SetInputOutput.
    /// </summary>
    public override ImageFormat InputFormat { get; } = new(ImagePixelFormatEnum.Bgrx32, F.Full, S.Bt709);
    public override ImageFormat OutputFormat { get; } = new(ImagePixelFormatEnum.Bgrx32, F.Full, S.Bt709);

    public RcdVngChromaMedianPass(Ref<Device> device, IShaderCompiler compiler, IShaderBuffer[] constantBuffers, SamplerState sampler)
        : base(device,
            compiler,
            new PixelShaderSourceEmbeddedResource(ShaderName, "PS_CHROMA_MEDIAN"),
            new VertexShaderSourceEmbeddedResource(ShaderName, "VS"),
            null)
    {
        // The same buffer array is bound to the pixel and vertex stages.
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = sampler;
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    /// <summary>
    /// Stays null until SetInputOutput runs, so the pass must be wired before it is drawn.
    /// </summary>
    private ShaderResourceView[] _srvs = null!;
    public override ShaderResourceView[] PixelShaderResources => _srvs;

    private RenderTargetView[] _rtv = null!;
    public override RenderTargetView[] RenderTargets => _rtv;

    /// <summary>
    /// Created on the first SetInputOutput with that call's size and kept afterwards, so later
    /// sizes are ignored; the converter's size check keeps them equal.
    /// </summary>
    private VertexSystemFullScreenPosUv? _vs;
    public override IVertexSystem VertexSystem => _vs!;

    public override ShaderResourceView[]? VertexShaderResources => null;
    public override SamplerState SamplerState { get; protected set; }

    /// <summary>
    /// Each call replaces the view arrays, so the pass can be rewired to other textures of the same
    /// size.
    /// </summary>
    public void SetInputOutput(IEffectTexture vngOut, IEffectTexture dst, Size size)
    {
        if (_vs is null)
        {
            _vs = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size);
        }
        _srvs = new[] { vngOut.ShaderResource };
        _rtv = new[] { dst.RenderTarget };
        Output = dst;
    }

    /// <summary>
    /// The vertex system is the only resource this class creates; the sampler and buffers belong to
    /// the converter, which disposes them.
    /// </summary>
    public override void Dispose()
    {
        _vs?.Dispose();
        base.Dispose();
    }
}

internal sealed class RcdVngScharrPass : EffectSinglePassDxShader, IEffectPassDxShaderWithInputResources
{
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCDVNG.hlsl";

    public override ImageFormat InputFormat { get; } = new(ImagePixelFormatEnum.Bgrx32, F.Full, S.Bt709);
    public override ImageFormat OutputFormat { get; } = new(ImagePixelFormatEnum.Bgrx32, F.Full, S.Bt709);

    public RcdVngScharrPass(Ref<Device> device, IShaderCompiler compiler, IShaderBuffer[] constantBuffers, SamplerState sampler)
        : base(device,
            compiler,
            new PixelShaderSourceEmbeddedResource(ShaderName, "PS_SCHARR"),
            new VertexShaderSourceEmbeddedResource(ShaderName, "VS"),
            null)
    {
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = sampler;
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    private ShaderResourceView[] _srvs = null!;
    public override ShaderResourceView[] PixelShaderResources => _srvs;

    private RenderTargetView[] _rtv = null!;
    public override RenderTargetView[] RenderTargets => _rtv;

    private VertexSystemFullScreenPosUv? _vs;
    public override IVertexSystem VertexSystem => _vs!;

    public override ShaderResourceView[]? VertexShaderResources => null;
    public override SamplerState SamplerState { get; protected set; }

    /// <summary>
    /// In the converter, dst is the single-channel green texture, reused here as this pass's
    /// output.
    /// </summary>
    public void SetInputOutput(IEffectTexture rcdOut, IEffectTexture dst, Size size)
    {
        if (_vs is null)
        {
            // Created lazily with the first size, the same as in the chroma median pass.
            _vs = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size);
        }
        _srvs = new[] { rcdOut.ShaderResource };
        _rtv = new[] { dst.RenderTarget };
        Output = dst;
    }

    public override void Dispose()
    {
        // Releases the lazily created vertex system before the base cleanup.
        _vs?.Dispose();
        base.Dispose();
    }
}

internal sealed class RcdVngVng4Pass : EffectSinglePassDxShader, IEffectPassDxShaderWithInputResources
{
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCDVNG.hlsl";

    public override ImageFormat InputFormat { get; } = new(ImagePixelFormatEnum.Bgrx32, F.Full, S.Bt709);
    public override ImageFormat OutputFormat { get; } = new(ImagePixelFormatEnum.Bgrx32, F.Full, S.Bt709);

    public RcdVngVng4Pass(Ref<Device> device, IShaderCompiler compiler, IShaderBuffer[] constantBuffers, SamplerState sampler)
        : base(device,
            compiler,
            new PixelShaderSourceEmbeddedResource(ShaderName, "PS_VNG4"),
            new VertexShaderSourceEmbeddedResource(ShaderName, "VS"),
            null)
    {
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = sampler;
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    private ShaderResourceView[] _srvs = null!;
    public override ShaderResourceView[] PixelShaderResources => _srvs;

    private RenderTargetView[] _rtv = null!;
    public override RenderTargetView[] RenderTargets => _rtv;

    private VertexSystemFullScreenPosUv? _vs;
    public override IVertexSystem VertexSystem => _vs!;

    public override ShaderResourceView[]? VertexShaderResources => null;
    public override SamplerState SamplerState { get; protected set; }

    /// <summary>
    /// raw is the Bayer source texture, and in the converter dst is a half-float RGBA target that
    /// the chroma median pass reads next.
    /// </summary>
    public void SetInputOutput(IEffectTexture raw, IEffectTexture dst, Size size)
    {
        if (_vs is null)
        {
            // Created once; later calls keep the first size.
            _vs = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size);
        }
        _srvs = new[] { raw.ShaderResource };
        _rtv = new[] { dst.RenderTarget };
        Output = dst;
    }

    public override void Dispose()
    {
        // Releases the vertex system, which may still be null if SetInputOutput never ran.
        _vs?.Dispose();
        base.Dispose();
    }
}
