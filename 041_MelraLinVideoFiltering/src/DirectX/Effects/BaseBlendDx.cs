/*
 * Blends two input textures, passed as small and large, into one destination with a single
 * pixel-shader pass. The VS and PS entry points come from one embedded HLSL resource. A Mix weight
 * in a constant buffer is shared by both shader stages and can be changed between frames with
 * SetMix. SetInputOutput must be called before rendering, because the resource and target arrays
 * start unset and the vertex system is only created there.
 */
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using Vector3 = SharpDX.Vector3;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class BaseBlendDx : EffectSinglePassDxShader, IEffectSimple
{
    private const string ShaderName = "DirectX.Effects.LtmBaseBlend.hlsl";

    /// <summary>
    /// Sequential layout plus the Vector3 pad makes 4 + 12 = 16 bytes, matching the 16-byte size
    /// granularity of Direct3D constant buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Params : IEquatable<Params>
    {
        public float Mix;
        public Vector3 _pad;

        public bool Equals(Params other) =>
            Mix.Equals(other.Mix) && _pad.Equals(other._pad);

        public override bool Equals(object? obj) => obj is Params p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(Mix, _pad);
    }

    private readonly ShaderConstantBuffer<Params> _params;

    private ShaderResourceView[] _srvs = null!;
    private RenderTargetView[] _rtv = null!;
    private VertexSystemFullScreenPosUv? _vs;

    private ImageFormat _fmtIn, _fmtOut;

    public BaseBlendDx(Ref<Device> device, IShaderCompiler compiler)
        : base(device, compiler,
            pixelShaderSource: new PixelShaderSourceEmbeddedResource(
                shaderResourceName: ShaderName, shaderFunctionName: "PS"),
            vertexShaderSource: new VertexShaderSourceEmbeddedResource(
                shaderResourceName: ShaderName, shaderFunctionName: "VS"),
            computeShaderSource: null, vsProfile: "vs_5_0", psProfile: "ps_5_0", "cs_5_0")
    {
        // Mix starts at 0.5 until SetMix is called.
        _params = new ShaderConstantBuffer<Params>(device.Value, new Params { Mix = 0.5f });

        PixelShaderConstantBuffers = [_params];
        VertexShaderConstantBuffers = [_params];
        // Linear filtering with clamped U and V, so samples at the edges never wrap to the
        // opposite side of the image.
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

        _fmtIn = _fmtOut = new ImageFormat(ImagePixelFormatEnum.P010LE, ColorRange.Limited, ColorSpace.RGB);
    }

    public void SetMix(float mix)
    {
        // Params is a struct, so p is a copy. Assigning it back to Value is what stores the new
        // Mix.
        var p = _params.Value;
        p.Mix = mix;
        _params.Value = p;
    }

    public void SetInputOutput(IEffectTexture small, IEffectTexture large, IEffectTexture dst)
    {
        var width = small.Texture.Description.Width;
        var height = small.Texture.Description.Height;
        
        // Built only on the first call and sized from the small texture. Later calls with other
        // sizes keep the first vertex system.
        _vs ??= new VertexSystemFullScreenPosUv(
            Device.Value,
            VertexShaderBytes,
            new Size(width, height), false, false);
        // The array order fixes which texture goes to slot 0 and which to slot 1.
        _srvs = [small.ShaderResource, large.ShaderResource];
        _rtv = [dst.RenderTarget];

        // A half-float RGBA input maps to Gray16LE and any other format to P010LE; the output
        // format mirrors the input.
        ImagePixelFormatEnum pixelFormat = small.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.Gray16LE
            : ImagePixelFormatEnum.P010LE;
        _fmtIn = new ImageFormat(pixelFormat, ColorRange.Limited, ColorSpace.RGB);
        _fmtOut = _fmtIn;

        Output = dst;
    }

    public override ShaderResourceView[] PixelShaderResources => _srvs;
    public override RenderTargetView[] RenderTargets => _rtv;
    public override IVertexSystem VertexSystem => _vs!;
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override SamplerState SamplerState { get; protected set; }
    public override ImageFormat InputFormat => _fmtIn;
    public override ImageFormat OutputFormat => _fmtOut;

    /// <summary>
    /// Releases this class's own buffer, vertex system and sampler before the base class cleans up.
    /// </summary>
    public override void Dispose()
    {
        _params.Dispose();
        _vs?.Dispose();
        SamplerState?.Dispose();
        base.Dispose();
    }
}
