/*
 * Runs one full-screen draw of the guided-filter pixel stage: it binds a luma texture and a
 * coefficient texture as pixel-shader inputs, renders into a single target and reports that target
 * as its output. The base shader class reads the resource, target, vertex-system and sampler
 * properties below. SetInputOutput must therefore run before the pass is drawn, and until then
 * those properties hold null. The reported format starts as 32-bit float RGB and is re-derived
 * from the luma input on each SetInputOutput call.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MotionCatalyst.Logging;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using SharpDX.Mathematics.Interop;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Guided-filter base apply pass.
/// Inputs:
///  0) L  (luma)
///  1) guided-filter coefficients
/// Uses PS_BASE of DirectX.Effects.GuidedBase.hlsl.
/// </summary>
internal sealed class GuidedBaseApplyPass : EffectSinglePassDxShader, IEffectSimple
{
    private const string ShaderName = "DirectX.Effects.GuidedBase.hlsl";
    private IEffectTexture? _output;
    private ImageFormat _fmtIn;
    private ImageFormat _fmtOut;
    private ShaderResourceView[]? _srvs;
    private RenderTargetView[]? _rtv;
    private VertexSystemFullScreenPosUv? _vs;

    public GuidedBaseApplyPass(
        Ref<Device> device,
        IShaderCompiler compiler,
        IShaderBuffer[] constantBuffers)
        : base(
            device,
            compiler,
            new PixelShaderSourceEmbeddedResource(ShaderName, "PS_BASE"),
            new VertexShaderSourceEmbeddedResource(ShaderName, "VS"),
            null,
            "vs_5_0",
            "ps_5_0",
            "cs_5_0")
    {
        // The same buffer array is bound to both the vertex and the pixel stage.
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;

        // Linear filtering with clamped U/V addressing, so samples past an edge repeat the border
        // texels instead of wrapping to the opposite side.
        SamplerState = new SamplerState(
            device.Value,
            new SamplerStateDescription
            {
                Filter = Filter.MinMagMipLinear,
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Wrap,
                BorderColor = SharpDX.Color.Red,
                ComparisonFunction = Comparison.Never,
                MinimumLod = 0,
                MaximumLod = float.MaxValue
            });

        _fmtIn = _fmtOut = new ImageFormat(ImagePixelFormatEnum.GPU_RGB_F32, ColorRange.Full, ColorSpace.BT709);
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public override ShaderResourceView[] PixelShaderResources => _srvs!;
    public override RenderTargetView[] RenderTargets => _rtv!;
    public override IVertexSystem VertexSystem => _vs!;
    public override ShaderResourceView[] VertexShaderResources => null;
    public override SamplerState SamplerState { get; protected set; }

    public override ImageFormat InputFormat => _fmtIn;
    public override ImageFormat OutputFormat => _fmtOut;
    public IEffectTexture Output => _output!;

    public void SetInputOutput(IEffectTexture src1, IEffectTexture src2, IEffectTexture dst)
    {
        int w = src1.Texture.Description.Width;
        int h = src1.Texture.Description.Height;

        // The full-screen vertex system is built once, sized from the first luma input, and reused
        // on later calls.
        if (_vs == null)
        {
            _vs = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, new Size(w, h), flip: false, mirror: false);
        }

        // Slot order matters: index 0 is the luma input and index 1 the coefficients, matching the
        // pixel shader's inputs.
        _srvs = new[] { src1.ShaderResource, src2.ShaderResource };
        _rtv = new[] { dst.RenderTarget };
        _output = dst;

        // Half-float RGBA input is reported as GPU_RGB_F16, and any other texture format, such as
        // R32G32B32A32_Float, as GPU_RGB_F32.
        var inPix = src1.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.GPU_RGB_F16
            : ImagePixelFormatEnum.GPU_RGB_F32;

        _fmtIn = _fmtOut = new ImageFormat(inPix, ColorRange.Full, ColorSpace.BT709);
    }

    public override void Dispose()
    {
        // Releases the vertex system and sampler created by this class before the base disposal
        // runs.
        _vs?.Dispose();
        SamplerState?.Dispose();
        base.Dispose();
    }
}
