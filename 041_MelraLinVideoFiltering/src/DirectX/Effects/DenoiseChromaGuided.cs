/*
 * Runs one full-screen pixel-shader pass that denoises the source texture into the destination,
 * using a luma-guided Gaussian filter tuned by a parameter block. SetInputOutput must be called
 * before rendering. It rebuilds the vertex system when the source size changes, refreshes the
 * texel-size constant buffer, binds the source as the only shader input and the destination as the
 * only render target, and derives the reported formats from the source texture format. The same
 * two constant buffers feed both shader stages. Parameters start from the Balanced preset and can
 * be replaced whole, either from a named preset or from a mapping of legacy settings. A second
 * class loads an embedded shader and rewrites its window-radius define through a caching template
 * engine.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Chroma-preserving (luma-guided) denoise effect.
///
/// Performance-tolerant: one pixel-shader pass, no readbacks,
/// no <c>Device.Flush()</c>. Runs over the filter's source texture size,
/// which may be a decimated source.
///
/// <para>
/// Parameters are a configurable <c>Params</c> CBUF, initialized with the
/// Balanced preset.
/// </para>
/// </summary>
internal sealed class DenoiseChromaGuided
    : EffectSinglePassDxShader, IEffectSimple, IEffectPassDxShaderWithInputResources
{
    private const string ShaderResourceName = "DirectX.Effects.DenoiseChromaGuided.hlsl";
    
    /// <summary>
    /// Clamp addressing on all axes makes filter taps past an edge reuse the edge texel, so borders
    /// are not darkened; BorderColor only matters in Border mode and has no effect here.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
        Filter = Filter.MinMagMipLinear,
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Clamp,
        AddressW = TextureAddressMode.Clamp,
        BorderColor = Color.Black,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0,
        MaximumLod = float.MaxValue,
    };
    
    /// <summary>
    /// Holds the reciprocal of the source size; it is rewritten on every SetInputOutput call.
    /// </summary>
    private readonly ShaderConstantBuffer<Env> _env;
    private bool _isDisposed;
    
    /// <summary>
    /// Both arrays stay null until SetInputOutput runs, so the pass has no input or target before
    /// then.
    /// </summary>
    private ShaderResourceView[] _pixelShaderResources;
    private RenderTargetView[] _renderTargets;
    
    /// <summary>
    /// Serializes SetInputOutput calls so the vertex system, Env and bindings are replaced
    /// together.
    /// </summary>
    private readonly Lock _syncRoot = new();
    private VertexSystemFullScreenPosUv _vertexSystem;
    private ImageFormat _inputFormat;
    private ImageFormat _outputFormat;
    
    public DenoiseChromaGuided(
        Ref<Device> device,
        IShaderCompiler shaderCompiler)
        : base(
            device,
            shaderCompiler,
            new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
            new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"))
    {
        // The base constructor has already received this same device by the time this check runs.
        if (device == default)
            throw new ArgumentNullException(nameof(device));
        
        Parameters = new ShaderConstantBuffer<Params>(device.Value, Params.Preset(ChromaDenoiseProfile.Balanced));
        _env = new ShaderConstantBuffer<Env>(device.Value, new());
        // Both stages get the same two buffers in the same order, Env first and Params second.
        PixelShaderConstantBuffers = [_env, Parameters];
        VertexShaderConstantBuffers = [_env, Parameters];
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);
        // These RGBA8888 formats are placeholders until SetInputOutput reads the real source
        // format.
        _inputFormat = new ImageFormat(ImagePixelFormatEnum.RGBA8888, ColorRange.Full, ColorSpace.Bt709);
        _outputFormat = new ImageFormat(ImagePixelFormatEnum.RGBA8888, ColorRange.Full, ColorSpace.Bt709);
    }
    
    /// <summary>Tunable filter parameters (CBUF). Initialized with the Balanced preset.</summary>
    public ShaderConstantBuffer<Params> Parameters { get; }
    
    public override ImageFormat InputFormat => _inputFormat;
    public override ImageFormat OutputFormat => _outputFormat;
    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources;
    public override RenderTargetView[] RenderTargets => _renderTargets;
    public override SharpDX.Direct3D11.SamplerState SamplerState { get; protected set; }
    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override IVertexSystem VertexSystem => _vertexSystem;
    public override void Dispose()
    {
        // A second Dispose call returns here without disposing anything again.
        if (_isDisposed) return;
        try
        {
            _vertexSystem?.Dispose();
            SamplerState?.Dispose();
            
            Parameters.Dispose();
            _env.Dispose();
        }
        finally
        {
            // The base is disposed in finally, so its resources are released even if disposing a
            // member throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
    
    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);
        using var scope = _syncRoot.EnterScope();
        
        // Vertex system size from the source texture.
        var size = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
        // The vertex system is rebuilt only when the size changes; for example, going from
        // 1920x1080 to a decimated 960x540 source disposes the old one and creates a new one.
        if (_vertexSystem == null || _vertexSystem.Size != size)
        {
            _vertexSystem?.Dispose();
            _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size);
        }
        
        // The texel step is computed per axis; for 1920x1080 it is (1/1920, 1/1080), about
        // (0.000521, 0.000926).
        _env.Value = new Env(
            PixelSize: 1.0f / new Vector2(size.Width, size.Height));
        
        _pixelShaderResources =
        [
            srcTexture.ShaderResource,
        ];
        
        _renderTargets =
        [
            dstTexture.RenderTarget,
        ];
        
        // Only R16G16B16A16_Float is reported as a float format; any other texture format is
        // reported as RGBA8888.
        var pixelFormat = srcTexture.Texture.Description.Format == Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.RGBA16161616F
            : ImagePixelFormatEnum.RGBA8888;
        
        _inputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);
        _outputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);
        
        Output = dstTexture;
    }
    
    /// <summary>Named preset; replaces all parameters.</summary>
    public void ApplyPreset(ChromaDenoiseProfile profile)
        => Parameters.Value = Params.Preset(profile);
    
    /// <summary>
    /// Map legacy GUI values (noiseLevel in [0,0.2], lerpCoefficient in [0,1],
    /// gaussianSigmaPx in [0.5,4]) to the filter parameters.
    /// </summary>
    public void ApplyLegacy(float legacyNoiseLevel, float legacyLerpCoefficient = 0.5f, float legacyGaussianSigmaPx = 1.5f)
        => Parameters.Value = Params.LegacyMap(legacyNoiseLevel, legacyLerpCoefficient, legacyGaussianSigmaPx);

    /// <summary>
    /// The explicit field captures the positional value, and the unused Vector2 pads the struct to
    /// 16 bytes.
    /// </summary>
    internal readonly record struct Env(
        Vector2 PixelSize
    )
    {
        public readonly Vector2 PixelSize = PixelSize;
        public readonly Vector2 unused;
    }
    
    /// <summary>
    /// Fully controllable parameter block (32-byte, CBUF aligned).
    /// </summary>
    internal record struct Params
    {
        /// <summary>Gaussian radius in output pixels (1–3).</summary>
        public int Radius;
        /// <summary>Gaussian sigma (legacy GaussianBlur sigma, in px).</summary>
        public float SigmaSpatial;
        /// <summary>Chroma luma-similarity falloff (legacy exponent 1.25·σ_L).</summary>
        public float SigmaRange;
        /// <summary>Luma blend strength.</summary>
        public float LumaAlpha;
        /// <summary>Chroma blend strength.</summary>
        public float ChromaAlpha;
        /// <summary>Luma edge stop (luma-diff threshold). 1e6 ⇒ off (legacy parity).</summary>
        public float EdgeStop;
        /// <summary>
        /// The two padding floats only bring the block to 32 bytes; nothing reads them.
        /// </summary>
        private float _pad0;
        private float _pad1;

        /// <summary>
        /// Any value not listed, including undefined enum values, gets the same numbers as
        /// Balanced.
        /// </summary>
        public static Params Preset(ChromaDenoiseProfile p) => p switch
        {
            ChromaDenoiseProfile.Legacy => new()
            {
                Radius = 1, SigmaSpatial = 1.5f, SigmaRange = 0.10f, LumaAlpha = 0.25f, ChromaAlpha = 0.75f, EdgeStop = 1e6f,
            },
            ChromaDenoiseProfile.Preview => new()
            {
                Radius = 1, SigmaSpatial = 1.25f, SigmaRange = 0.07f, LumaAlpha = 0f, ChromaAlpha = 0.7f, EdgeStop = 0.18f,
            },
            ChromaDenoiseProfile.Low => new()
            {
                Radius = 1, SigmaSpatial = 1.5f, SigmaRange = 0.08f, LumaAlpha = 0.15f, ChromaAlpha = 0.85f, EdgeStop = 0.2f,
            },
            ChromaDenoiseProfile.Balanced => new()
            {
                Radius = 2, SigmaSpatial = 2.0f, SigmaRange = 0.08f, LumaAlpha = 0.25f, ChromaAlpha = 1.0f, EdgeStop = 0.2f,
            },
            ChromaDenoiseProfile.Medium => new()
            {
                Radius = 2, SigmaSpatial = 2.2f, SigmaRange = 0.10f, LumaAlpha = 0.30f, ChromaAlpha = 1.0f, EdgeStop = 0.22f,
            },
            ChromaDenoiseProfile.High => new()
            {
                Radius = 3, SigmaSpatial = 2.5f, SigmaRange = 0.12f, LumaAlpha = 0.35f, ChromaAlpha = 1.0f, EdgeStop = 0.25f,
            },
            ChromaDenoiseProfile.Strong => new()
            {
                Radius = 3, SigmaSpatial = 2.8f, SigmaRange = 0.14f, LumaAlpha = 0.40f, ChromaAlpha = 1.0f, EdgeStop = 0.28f,
            },
            ChromaDenoiseProfile.TexturePreserve => new()
            {
                Radius = 1, SigmaSpatial = 1.4f, SigmaRange = 0.06f, LumaAlpha = 0f, ChromaAlpha = 0.8f, EdgeStop = 0.18f,
            },
            _ => new() // Balanced fallback
            {
                Radius = 2, SigmaSpatial = 2f, SigmaRange = 0.08f, LumaAlpha = 0.25f, ChromaAlpha = 1f, EdgeStop = 0.2f,
            },
        };

        /// <summary>
        /// Maps legacy denoise settings to parameters; inputs are clamped.
        /// </summary>
        public static Params LegacyMap(float legacyNoiseLevel, float legacyLerpCoefficient = 0.5f, float legacyGaussianSigmaPx = 1.5f)
        {
            // Out-of-range inputs are clamped rather than rejected; for example, a noise level of
            // 0.3 becomes 0.2, and a sigma of 0.2 becomes 0.5.
            legacyNoiseLevel = MathUtil.Clamp(legacyNoiseLevel, 0f, 0.2f);
            legacyLerpCoefficient = MathUtil.Clamp(legacyLerpCoefficient, 0f, 1f);
            legacyGaussianSigmaPx = MathUtil.Clamp(legacyGaussianSigmaPx, 0.5f, 4f);

            // The radius is 1 for sigma up to 1.5 and 2 above that, so this mapping never produces
            // the radius 3 used by the High and Strong presets.
            var radius = legacyGaussianSigmaPx <= 1.5f ? 1 : 2;

            // With the defaults (noise 0.1, lerp 0.5, sigma 1.5), this yields Radius 1,
            // SigmaSpatial 1.5, SigmaRange 0.125, LumaAlpha 0.25 and ChromaAlpha 0.75. EdgeStop is
            // always 1e6, which the field comment marks as off.
            return new()
            {
                Radius = radius,
                SigmaSpatial = legacyGaussianSigmaPx,
                SigmaRange = 1.25f * legacyNoiseLevel,
                LumaAlpha = 0.5f * legacyLerpCoefficient,
                ChromaAlpha = 0.5f + 0.5f * legacyLerpCoefficient,
                EdgeStop = 1e6f,
            };
        }
    }
}

/// <summary>
/// Supplies shader text from an embedded resource with the window-radius define replaced by the
/// radius given at construction.
/// </summary>
internal sealed class DenoiseShaderSource : ShaderSourceEmbeddedResource
{
    private readonly ShaderTemplateEngineCaching<(string ShaderSourceName, int WindowRadius)> _templateEngine;
    
    public DenoiseShaderSource(
        int windowRadius,
        string shaderSourceName,
        string functionName)
        : base(shaderSourceName, functionName)
    {
        // Only radii from 1 to 10 inclusive are accepted; anything outside that range throws
        // before any template is built.
        if (windowRadius < 1)
            throw new ArgumentOutOfRangeException(
                nameof(windowRadius),
                "Window radius must be >= 1");
        if (windowRadius > 10)
            throw new ArgumentOutOfRangeException(
                nameof(windowRadius),
                "Window radius must be <= 10");
        
        // The cache key pairs the source name with the radius. The replacement text is formatted
        // with the invariant culture, so the number is always written as plain ASCII digits.
        _templateEngine = new(
            (shaderSourceName, windowRadius),
            [
                new("WINDOW_RADIUS 3", $"WINDOW_RADIUS {windowRadius.ToString(System.Globalization.CultureInfo.InvariantCulture)}"),
            ]);
    }
    
    public override string GetShader()
    {
        // The untemplated source comes from the embedded resource first; the radius substitution
        // is then applied to that text.
        var shader = base.GetShader();
        return _templateEngine.Template(shader);
    }
}
