/*
 * Full-screen single-pass effect that applies a gamma value to a texture with a vertex and pixel
 * shader taken from an embedded HLSL resource. The gamma value lives in a constant buffer shared
 * by both shader stages. SetInputOutput must run before drawing: it binds the source as the pixel
 * shader resource and the destination as the render target. It also rebuilds the full-screen
 * vertex system when the source size changes.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class Gamma : EffectSinglePassDxShader, IEffectSimple
{
    private const string ShaderResourceName = "DirectX.Effects.Gamma.hlsl";
    /// <summary>
    /// Linear filtering with U and V clamped, so samples at the edges repeat the edge pixels rather
    /// than wrapping.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
        Filter = Filter.MinMagMipLinear,
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Clamp,
        AddressW = TextureAddressMode.Wrap,
        BorderColor = SharpDX.Color.Red,
        ComparisonFunction = Comparison.Never,
        MinimumLod = float.MinValue,
        MaximumLod = float.MaxValue
    };

    /// <summary>
    /// Guards the resource, target and vertex system swaps in SetInputOutput.
    /// </summary>
    private readonly Lock _syncRoot = new();
    private bool _isDisposed;
    private ShaderResourceView[]? _pixelShaderResources;

    private RenderTargetView[]? _renderTargets;

    private VertexSystemFullScreenPosUv? _vertexSystem;

    public Gamma(Ref<Device> device, IShaderCompiler shaderCompiler) :
        base(device, shaderCompiler,
             new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
             new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
             null, "vs_5_0", "ps_5_0", "cs_5_0")
    {
        // A gamma of 1 is the starting value.
        Parameters = new ShaderConstantBuffer<GammaParameters>(device.Value, new GammaParameters
        {
            Gamma = 1
        });
        // The same buffer is bound to both stages, so one update reaches both shaders.
        PixelShaderConstantBuffers = [Parameters];
        VertexShaderConstantBuffers = [Parameters];

        SamplerState = new SamplerState(device.Value, _samplerStateDescription);
    }

    public ShaderConstantBuffer<GammaParameters> Parameters { get; }

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

    public override ShaderResourceView[]? PixelShaderResources => _pixelShaderResources;

    public override RenderTargetView[]? RenderTargets => _renderTargets;

    public override SamplerState? SamplerState { get; protected set; }

    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public override ShaderResourceView[]? VertexShaderResources => null;
    /// <summary>
    /// Null until the first SetInputOutput call.
    /// </summary>
    public override IVertexSystem VertexSystem => _vertexSystem;


    /// <summary>
    /// A second call returns at once. base.Dispose and the flag run in finally, so they happen even
    /// if a member's Dispose throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            SamplerState?.Dispose();
            _vertexSystem?.Dispose();
            Parameters.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        lock (_syncRoot)
        {
            var size = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);

            // The vertex system depends only on size and is rebuilt only when the source size
            // changes, for example from 1280×720 to 1920×1080.
            if (_vertexSystem == null || _vertexSystem.Size != (SizeF)size)
            {
                _vertexSystem?.Dispose();
                // Built from the compiled vertex shader bytes held by the base class.
                _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, (byte[])VertexShaderBytes!, (SizeF)size, false, false);
            }

            _pixelShaderResources = [srcTexture.ShaderResource];
            _renderTargets = [dstTexture.RenderTarget];

            Output = dstTexture;
        }
    }

    /// <summary>
    /// A float plus a Vector3 makes 16 bytes; Direct3D 11 requires constant buffer sizes to be
    /// multiples of 16, so Unused pads the struct.
    /// </summary>
    internal record struct GammaParameters
    {
        public float Gamma;
        public readonly SharpDX.Vector3 Unused;
    }

    /// <summary>
    /// Gamma keeps the format: half-float targets are reported as 16-bit UNorm and every other
    /// format as 8-bit RGBA, as the mask does.
    /// </summary>
    public override MelraLin.Video.Core.ImageFormat InputFormat => new(
        Output?.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
            ? MelraLin.Video.Core.ImagePixelFormatEnum.R16G16B16A16_UNorm
            : MelraLin.Video.Core.ImagePixelFormatEnum.R8G8B8A8_UNorm,
        MotionCatalyst.DomainModel.Video.ColorRange.PC,
        MotionCatalyst.DomainModel.Video.ColorSpace.AUTO);

    /// <summary>
    /// Output matches the input, since gamma changes values, not format.
    /// </summary>
    public override MelraLin.Video.Core.ImageFormat OutputFormat => InputFormat;
}
