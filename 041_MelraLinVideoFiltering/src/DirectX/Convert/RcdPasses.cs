/*
 * Four single-pass full-screen shader passes each compile a different pixel entry point (PS_LPF,
 * PS_GREEN, PS_PQ_DIR, PS_FINAL) from the same embedded HLSL source, and all use its shared VS
 * vertex entry. Each pass receives its constant buffer array and sampler at construction. It
 * learns its textures only through SetInputOutput, which must be called before the pass renders,
 * because its views and vertex system stay null until then. The LPF and PQ-direction passes read
 * only the raw texture, and the green pass reads raw, vhDir and the LPF result. The final pass
 * reads raw, the green result, vhDir and the PQ-direction result, so it must run after the passes
 * that write those textures.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using Format = MelraLin.Video.Core.ImagePixelFormatEnum;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// Runs PS_LPF over the single raw texture and writes one render target, declaring the Bayer format
/// unchanged from input to output.
/// </summary>
internal sealed class RcdLpfPass : EffectSinglePassDxShader, IEffectPassDxShaderWithInputResources
{
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCD.hlsl";

    public override ImageFormat InputFormat { get; } =
        new(Format.BAYER_GBRG16LE, ColorRange.FULL, ColorSpace.BT_709);

    public override ImageFormat OutputFormat { get; } =
        new(Format.BAYER_GBRG16LE, ColorRange.FULL, ColorSpace.BT_709);

    /// <summary>
    /// Null until the first SetInputOutput call, and replaced as a new array on every later call.
    /// </summary>
    private ShaderResourceView[] _srvs;
    private RenderTargetView[] _rtv;
    private VertexSystemFullScreenPosUv _vs;

    public RcdLpfPass(
        TelnoRen.Utilities.Ref.Ref<Device> device,
        IShaderCompiler compiler,
        IShaderBuffer[] constantBuffers,
        SamplerState sampler) : base(
        device,
        compiler,
        new PixelShaderSourceEmbeddedResource(ShaderName, "PS_LPF"),
        new VertexShaderSourceEmbeddedResource(ShaderName, "VS"))
    {
        // The same array is handed to both stages, so any buffer update is seen by the vertex and
        // pixel shaders alike.
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = sampler;
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[] PixelShaderResources => _srvs;
    public override RenderTargetView[] RenderTargets => _rtv;
    public override IVertexSystem VertexSystem => _vs;
    /// <summary>
    /// No textures are bound to the vertex stage in any of these passes.
    /// </summary>
    public override ShaderResourceView[] VertexShaderResources => null;
    public override SamplerState SamplerState { get; protected set; }

    public void SetInputOutput(IEffectTexture raw, IEffectTexture dst, Size size)
    {
        // ??= builds the full-screen vertex system only on the first call, using that call's size,
        // so a different size passed later does not rebuild it.
        _vs ??= new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size, false);
        _srvs = [raw.ShaderResource];
        _rtv = [dst.RenderTarget];
        // Publishing dst as Output lets the next pass or the caller take this pass's result from
        // the base class.
        Output = dst;
    }

    /// <summary>
    /// _vs is null if SetInputOutput was never called, which the null-conditional covers, and it is
    /// released before the base class disposes its shaders.
    /// </summary>
    public override void Dispose()
    {
        _vs?.Dispose();
        base.Dispose();
    }
}

/// <summary>
/// Runs PS_GREEN, which reads three textures and writes one.
/// </summary>
internal sealed class RcdGreenPass : EffectSinglePassDxShader, IEffectPassDxShaderWithInputResources
{
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCD.hlsl";

    public override ImageFormat InputFormat { get; } =
        new(Format.BAYER_GBRG16LE, ColorRange.FULL, ColorSpace.BT_709);

    public override ImageFormat OutputFormat { get; } =
        new(Format.BAYER_GBRG16LE, ColorRange.FULL, ColorSpace.BT_709);

    private ShaderResourceView[] _srvs;
    private RenderTargetView[] _rtv;
    private VertexSystemFullScreenPosUv _vs;

    public RcdGreenPass(
        TelnoRen.Utilities.Ref.Ref<Device> device,
        IShaderCompiler compiler,
        IShaderBuffer[] constantBuffers,
        SamplerState sampler) : base(
        device,
        compiler,
        new PixelShaderSourceEmbeddedResource(ShaderName, "PS_GREEN"),
        new VertexShaderSourceEmbeddedResource(ShaderName, "VS"))
    {
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = sampler;
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[] PixelShaderResources => _srvs;
    public override RenderTargetView[] RenderTargets => _rtv;
    public override IVertexSystem VertexSystem => _vs;
    public override ShaderResourceView[] VertexShaderResources => null;
    public override SamplerState SamplerState { get; protected set; }

    public void SetInputOutput(
        IEffectTexture raw,
        IEffectTexture vhDir,
        IEffectTexture lpf,
        IEffectTexture dst,
        Size size)
    {
        _vs ??= new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size, false);
        // Views are bound in the order raw, vhDir, lpf, and callers must pass the textures in that
        // order; lpf must already hold the RcdLpfPass result.
        _srvs = [raw.ShaderResource, vhDir.ShaderResource, lpf.ShaderResource];
        _rtv = [dst.RenderTarget];
        Output = dst;
    }

    public override void Dispose()
    {
        _vs?.Dispose();
        base.Dispose();
    }
}

/// <summary>
/// Runs PS_PQ_DIR over the raw texture alone, with the same binding scheme as RcdLpfPass.
/// </summary>
internal sealed class RcdPqDirPass : EffectSinglePassDxShader, IEffectPassDxShaderWithInputResources
{
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCD.hlsl";

    public override ImageFormat InputFormat { get; } =
        new(Format.BAYER_GBRG16LE, ColorRange.FULL, ColorSpace.BT_709);

    public override ImageFormat OutputFormat { get; } =
        new(Format.BAYER_GBRG16LE, ColorRange.FULL, ColorSpace.BT_709);

    private ShaderResourceView[] _srvs;
    private RenderTargetView[] _rtv;
    private VertexSystemFullScreenPosUv _vs;

    public RcdPqDirPass(
        TelnoRen.Utilities.Ref.Ref<Device> device,
        IShaderCompiler compiler,
        IShaderBuffer[] constantBuffers,
        SamplerState sampler) : base(
        device,
        compiler,
        new PixelShaderSourceEmbeddedResource(ShaderName, "PS_PQ_DIR"),
        new VertexShaderSourceEmbeddedResource(ShaderName, "VS"))
    {
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = sampler;
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[] PixelShaderResources => _srvs;
    public override RenderTargetView[] RenderTargets => _rtv;
    public override IVertexSystem VertexSystem => _vs;
    public override ShaderResourceView[] VertexShaderResources => null;
    public override SamplerState SamplerState { get; protected set; }

    public void SetInputOutput(IEffectTexture raw, IEffectTexture dst, Size size)
    {
        // As in the other passes, the vertex system keeps the size from the first call.
        _vs ??= new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size, false);
        _srvs = [raw.ShaderResource];
        _rtv = [dst.RenderTarget];
        Output = dst;
    }

    public override void Dispose()
    {
        _vs?.Dispose();
        base.Dispose();
    }
}

/// <summary>
/// Runs PS_FINAL over four inputs, and its declared output format follows the destination texture
/// instead of being fixed.
/// </summary>
internal sealed class RcdFinalPass : EffectSinglePassDxShader, IEffectPassDxShaderWithInputResources
{
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCD.hlsl";

    public override ImageFormat InputFormat { get; } =
        new(Format.BAYER_GBRG16LE, ColorRange.FULL, ColorSpace.BT_709);

    /// <summary>
    /// Starts as the Bayer format and is recomputed on every SetInputOutput, so OutputFormat is
    /// only meaningful after that call.
    /// </summary>
    private ImageFormat _fmtOut;

    private ShaderResourceView[] _srvs;
    private RenderTargetView[] _rtv;
    private VertexSystemFullScreenPosUv _vs;

    public RcdFinalPass(
        TelnoRen.Utilities.Ref.Ref<Device> device,
        IShaderCompiler compiler,
        IShaderBuffer[] constantBuffers,
        SamplerState sampler) : base(
        device,
        compiler,
        new PixelShaderSourceEmbeddedResource(ShaderName, "PS_FINAL"),
        new VertexShaderSourceEmbeddedResource(ShaderName, "VS"))
    {
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        SamplerState = sampler;
        _fmtOut = new ImageFormat(Format.BAYER_GBRG16LE, ColorRange.FULL, ColorSpace.BT_709);
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[] PixelShaderResources => _srvs;
    public override RenderTargetView[] RenderTargets => _rtv;
    public override IVertexSystem VertexSystem => _vs;
    public override ShaderResourceView[] VertexShaderResources => null;
    public override SamplerState SamplerState { get; protected set; }

    public override ImageFormat OutputFormat => _fmtOut;

    public void SetInputOutput(
        IEffectTexture raw,
        IEffectTexture green,
        IEffectTexture vhDir,
        IEffectTexture pqDir,
        IEffectTexture dst,
        Size size)
    {
        _vs ??= new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size, false);
        // Bound in the order raw, green, vhDir, pqDir, and green and pqDir must already have been
        // rendered.
        _srvs = [raw.ShaderResource, green.ShaderResource, vhDir.ShaderResource, pqDir.ShaderResource];
        _rtv = [dst.RenderTarget];
        Output = dst;

        // With a dst created as R16G16B16A16_Float, the pass reports RGBA16LE. With any other DXGI
        // format, such as a single-channel 16-bit texture, it keeps reporting BAYER_GBRG16LE.
        _fmtOut = dst.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
            ? new ImageFormat(Format.RGBA16LE, ColorRange.FULL, ColorSpace.BT_709)
            : new ImageFormat(Format.BAYER_GBRG16LE, ColorRange.FULL, ColorSpace.BT_709);
    }

    /// <summary>
    /// Like the other passes, it disposes the lazily created vertex system first and tolerates its
    /// absence.
    /// </summary>
    public override void Dispose()
    {
        _vs?.Dispose();
        base.Dispose();
    }
}
