/*
 * Runs one full-screen pixel pass, entry PS_BLEND, that reads three textures, rcdOut, vngOut and
 * blurH, and writes one destination. The caller supplies the constant buffers and sampler, and
 * both shader stages share them. SetInputOutput must run before rendering, because it binds the
 * inputs and target and builds the full-screen geometry on its first call. It also derives
 * OutputFormat from the destination texture.
 */
using System.Drawing;
using MelraLin.Utils.Types;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using Size=MelraLin.Utils.Types.Size;
using SizeF=MelraLin.Utils.Types.SizeF;
using TelnoRen.Utilities.Ref;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Vector2=SharpDX.Vector2;
using Vector3=SharpDX.Vector3;
using Vector4=SharpDX.Vector4;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.Convert;

internal sealed class RcdVngBlendPass : EffectSinglePassDxShader,
    IEffectPassDxShaderWithInputResources
{
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCDVNG.hlsl";

    /// <summary>
    /// Fixed input format: the pass always expects UI16M data.
    /// </summary>
    public override ImageFormat InputFormat { get; } = new ImageFormat(ImagePixelFormatEnum.UI16M, ColorRange.Full, ImagePixelFormatEnum.UI16M.GuessColorSpace());

    /// <summary>
    /// Starts as UI16M in the constructor and is replaced on each SetInputOutput call.
    /// </summary>
    private ImageFormat _fmtOut;
    public override ImageFormat OutputFormat => _fmtOut;

    private ShaderResourceView[] _srvs;
    private RenderTargetView[] _rtv;
    private VertexSystemFullScreenPosUv _vs;

    public RcdVngBlendPass(
        Ref<Device> device,
        IShaderCompiler compiler,
        IShaderBuffer[] constantBuffers,
        SamplerState sampler)
        : base(
            device,
            compiler,
            new PixelShaderSourceEmbeddedResource(ShaderName, "PS_BLEND"),
            new VertexShaderSourceEmbeddedResource(ShaderName, "VS"),
            null, "vs_5_0", "ps_5_0", "cs_5_0")
    {
        PixelShaderConstantBuffers = constantBuffers;
        VertexShaderConstantBuffers = constantBuffers;
        // Assigned but not created here; this Dispose releases only the vertex system it built
        // itself.
        SamplerState = sampler;
        _fmtOut = new ImageFormat(ImagePixelFormatEnum.UI16M, ColorRange.Full, ImagePixelFormatEnum.UI16M.GuessColorSpace());
    }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public override ShaderResourceView[] PixelShaderResources => _srvs;
    public override RenderTargetView[] RenderTargets => _rtv;
    public override IVertexSystem VertexSystem => _vs;
    public override ShaderResourceView[] VertexShaderResources => null;

    public override SamplerState SamplerState { get; protected set; }

    public void SetInputOutput(
        IEffectTexture rcdOut,
        IEffectTexture vngOut,
        IEffectTexture blurH,
        IEffectTexture dst,
        Size size)
    {
        // The size is read only on the first call. Later calls reuse that geometry even if they
        // pass a different size.
        if (_vs == null)
        {
            _vs = new VertexSystemFullScreenPosUv(
                Device.Value,
                VertexShaderBytes,
                size, false, false);
        }

        // This order fixes the pixel shader resource indices: rcdOut is at 0, vngOut at 1 and
        // blurH at 2.
        _srvs = [rcdOut.ShaderResource, vngOut.ShaderResource, blurH.ShaderResource];
        _rtv = [dst.RenderTarget];
        Output = dst;

        // derive output format from the destination texture
        bool valid = dst.Texture.Description.Format == Format.R16G16B16A16_Float;
        // An R16G16B16A16_Float destination yields UI16MPLANAR, and any other format falls back to
        // UI16M.
        _fmtOut = valid
            ? new ImageFormat(
                ImagePixelFormatEnum.UI16MPLANAR,
                ColorRange.Full, ImagePixelFormatEnum.UI16MPLANAR.GuessColorSpace())
            : new ImageFormat(
                ImagePixelFormatEnum.UI16M,
                ColorRange.Full, ImagePixelFormatEnum.UI16M.GuessColorSpace());
    }

    /// <summary>
    /// Releases the geometry created in SetInputOutput before the base cleanup. It does nothing
    /// extra if the input was never set.
    /// </summary>
    public override void Dispose()
    {
        _vs?.Dispose();
        base.Dispose();
    }
}
