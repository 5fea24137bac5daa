/*
 * Runs one full-screen pixel pass, entry PS_BLUR_H from the same shader file as the blend pass,
 * reading one texture named mask and writing one destination. Input and output formats are both
 * fixed at UI16M. The caller supplies the constant buffers and sampler, and both shader stages
 * share them. SetInputOutput must run before rendering to bind the textures and to build the
 * geometry on its first call.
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

internal sealed class RcdVngBlurHPass : EffectSinglePassDxShader,
    IEffectPassDxShaderWithInputResources
{
    private const string ShaderName = "DirectX.Convert.ConvertBayerDemosaicRCDVNG.hlsl";

    public override ImageFormat InputFormat { get; } = new ImageFormat(ImagePixelFormatEnum.UI16M, ColorRange.Full, ImagePixelFormatEnum.UI16M.GuessColorSpace());
    public override ImageFormat OutputFormat { get; } = new ImageFormat(ImagePixelFormatEnum.UI16M, ColorRange.Full, ImagePixelFormatEnum.UI16M.GuessColorSpace());

    private ShaderResourceView[] _srvs;
    private RenderTargetView[] _rtv;
    private VertexSystemFullScreenPosUv _vs;

    public RcdVngBlurHPass(
        Ref<Device> device,
        IShaderCompiler compiler,
        IShaderBuffer[] constantBuffers,
        SamplerState sampler)
        : base(
            device,
            compiler,
            new PixelShaderSourceEmbeddedResource(ShaderName, "PS_BLUR_H"),
            new VertexShaderSourceEmbeddedResource(ShaderName, "VS"),
            null, "vs_5_0", "ps_5_0", "cs_5_0")
    {
        // The same array goes to both stages, so they read identical constants. The caller keeps
        // ownership of the array and the sampler.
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
        IEffectTexture mask,
        IEffectTexture dst,
        Size size)
    {
        // Geometry is built once from the first size passed. Later sizes are ignored because this
        // branch is skipped.
        if (_vs == null)
        {
            _vs = new VertexSystemFullScreenPosUv(
                Device.Value,
                VertexShaderBytes,
                size, false, false);
        }

        // Index 0 of the pixel shader resources is the only input this pass reads.
        _srvs = [mask.ShaderResource];
        _rtv = [dst.RenderTarget];
        Output = dst;
    }

    /// <summary>
    /// Releases only the geometry built here before the base cleanup; the shared sampler is left to
    /// its owner.
    /// </summary>
    public override void Dispose()
    {
        _vs?.Dispose();
        base.Dispose();
    }
}
