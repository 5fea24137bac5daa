/*
 * Runs a denoise pass as one DirectX pixel shader over a full-screen quad, with the vertex and
 * pixel shaders built from the same HLSL resource and the same window radius. Two constant buffers
 * feed both stages: Env, which holds the reciprocal texture size, and Params, which holds the
 * filter settings. SetInputOutput must run before the effect is drawn, because the render targets
 * and vertex system stay null until then. SetInputOutput holds a lock while it swaps textures,
 * buffers and formats.
 */
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using TelnoRen.Utilities.Ref;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;

namespace MelraLin.Video.Filtering.DirectX.Effects;

[SuppressMessage("Style", "IDE0130:Namespace does not match folder structure", Justification = "Existing project structure")]
internal sealed class Denoise : EffectSinglePassDxShader, IEffectSimple
{
    private const string ShaderResourceName = "DirectX.Effects.Denoise.hlsl";

    private readonly ShaderConstantBuffer<Env> _env;
    /// <summary>
    /// With Clamp on U and V, lookups past the texture edge return the edge texels rather than the
    /// border colour.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
        Filter = Filter.MinMagMipLinear,
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Clamp,
        AddressW = TextureAddressMode.Border,
        BorderColor = Color.Black,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0,
        MaximumLod = float.MaxValue
    };
    private readonly Lock _syncRoot = new();

    private bool _isDisposed;
    private ShaderResourceView[]? _pixelShaderResources;
    private RenderTargetView[]? _renderTargets;
    private VertexSystemFullScreenPosUv? _vertexSystem;

    private ImageFormat _inputFormat;
    private ImageFormat _outputFormat;

    /// <summary>
    /// The window radius goes into both shader sources, so the shaders are compiled per radius and
    /// the radius cannot change afterwards.
    /// </summary>
    public Denoise(Ref<Device> device, int windowRadius, IShaderCompiler shaderCompiler)
        : base(device,
               shaderCompiler,
               new DenoiseShaderSource(windowRadius, ShaderResourceName, "PS"),
               new DenoiseShaderSource(windowRadius, ShaderResourceName, "VS"),
               null,
               "vs_4_0",
               "ps_4_0",
               "cs_5_0")
    {
        if (device == default)
            throw new ArgumentNullException(nameof(device));

        Parameters = new ShaderConstantBuffer<Params>(device.Value, new Params());
        _env = new ShaderConstantBuffer<Env>(device.Value, new Env());
        // Both stages get the same two buffers in the same order.
        PixelShaderConstantBuffers = [_env, Parameters];
        VertexShaderConstantBuffers = [_env, Parameters];
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);

        WindowRadius = windowRadius;
        // These BGRA defaults hold only until SetInputOutput picks the format from the source
        // texture.
        _inputFormat = new ImageFormat(ImagePixelFormatEnum.PIX_FMT_BGRA, ColorRange.PC, ColorSpace.BT709);
        _outputFormat = new ImageFormat(ImagePixelFormatEnum.PIX_FMT_BGRA, ColorRange.PC, ColorSpace.BT709);
    }

    internal bool IsDisposed => _isDisposed;

    public ShaderConstantBuffer<Params> Parameters { get; }

    public override ImageFormat InputFormat => _inputFormat;
    public override ImageFormat OutputFormat => _outputFormat;

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override ShaderResourceView[]? PixelShaderResources => _pixelShaderResources;
    /// <summary>
    /// This is null until SetInputOutput has run.
    /// </summary>
    public override RenderTargetView[] RenderTargets => _renderTargets!;
    public override SamplerState SamplerState { get; protected set; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override IVertexSystem VertexSystem => _vertexSystem!;
    public int WindowRadius { get; }
    public override void Dispose()
    {
        if (_isDisposed)
            return;

        // The finally block still disposes the base and sets the flag if one member's Dispose
        // throws, and the flag makes later calls return at once.
        try
        {
            _vertexSystem?.Dispose();
            SamplerState?.Dispose();
            Parameters.Dispose();
            _env.Dispose();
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

        using Lock.Scope __ = _syncRoot.EnterScope();

        Size srcSize = new(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
        // The quad is rebuilt only when the source size changes, so frames of a steady size reuse
        // it.
        if (_vertexSystem is null || _vertexSystem.Size != srcSize)
        {
            _vertexSystem?.Dispose();
            _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, srcSize);
        }

        // Dividing one by each dimension gives the UV step of one texel, e.g. a 1920x1080 source
        // gives about (0.00052, 0.00093).
        _env.Value = new Env(1.0f / new Vector2(srcSize.Width, srcSize.Height));
        _pixelShaderResources = [srcTexture.ShaderResource];
        _renderTargets = [dstTexture.RenderTarget];
        // Half-float RGBA sources are tagged RGBA and every other format is tagged BGRA; input and
        // output always get the same tag.
        ImagePixelFormatEnum imagePixelFormatEnum =
            srcTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.PIX_FMT_RGBA
            : ImagePixelFormatEnum.PIX_FMT_BGRA;
        _inputFormat = new ImageFormat(imagePixelFormatEnum, ColorRange.PC, ColorSpace.BT709);
        _outputFormat = new ImageFormat(imagePixelFormatEnum, ColorRange.PC, ColorSpace.BT709);
        Output = dstTexture;
    }

    internal record struct Env(Vector2 PixelSize) : IEquatable<Env>
    {
        public readonly Vector2 PixelSize = PixelSize;
        /// <summary>
        /// This pads the buffer to 16 bytes, the size unit Direct3D 11 constant buffers need.
        /// </summary>
        public readonly Vector2 unused;
    }

    internal record struct Params : IEquatable<Params>
    {
        public Params

            (
                float noiseLevel,
                float lerpCoefficient,
                float weightThreshold,
                float counterThreshold,
                float gaussianSigma)
        {
            // The square is stored inverted, e.g. a noise level of 0.1 is stored as 100; a zero
            // level gives infinity, since float division does not throw.
            NoiseLevel = 1.0f / (noiseLevel * noiseLevel);
            LerpCoefficient = lerpCoefficient;
            WeightThreshold = weightThreshold;
            CounterThreshold = counterThreshold;
            // Sigma is stored as its reciprocal, e.g. 2 becomes 0.5.
            GaussianSigma = 1.0f / gaussianSigma;
        }
        public Params(VideoDenoiseFilter filter) : this(
                filter.NoiseLevel,
                filter.LerpCoefficient,
                filter.WeightThreshold,
                filter.CounterThreshold,
                filter.GaussianSigma)
        {
            ArgumentNullException.ThrowIfNull(filter);
        }

        /// <summary>
        /// The memory layout follows this declaration order, not the constructor's argument order.
        /// </summary>
        public readonly float NoiseLevel;
        public readonly float WeightThreshold;
        public readonly float LerpCoefficient;
        public readonly float CounterThreshold;
        public readonly float GaussianSigma;
        /// <summary>
        /// Five floats plus this Vector3 make 32 bytes, a multiple of 16.
        /// </summary>
        public readonly Vector3 unused;
    }
}
