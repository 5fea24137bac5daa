using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using System;
using System.Runtime.InteropServices;
using Format = SharpDX.DXGI.Format;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
///     GPU-side green-guided RAW/Bayer denoise. Operates on single-channel Bayer planes
///     (R8_UNorm or R16_UNorm).
/// </summary>
public sealed class RawDenoiseGreenGuided : EffectSinglePassDxShader, IEffectSimple
{ 
    private const string ShaderResourceName = "DirectX.Effects.RawDenoiseGreenGuided.hlsl";

    private readonly ShaderConstantBuffer<BayerDenoiseInfo> _cb;
    private bool _isDisposed;

    /// <summary>PS-stage shader resources. Order: [0]=source plane, [1]=sigma map.</summary>
    private ShaderResourceView[]? _psResources;

    /// <summary>Render targets bound for output.</summary>
    private RenderTargetView[]? _rtvs;

    private VertexSystemFullScreenPosUv? _vs;

    /// <summary>
    /// Deferred per-frame parameters. SetParameters() stores them here (and rewrites _cb if a frame
    /// is already configured). SetInputOutput() consumes them once Size is known — avoids requiring
    /// callers to choreograph call ordering between the two.
    /// </summary>
    private Vector2 _requestedFirstRed = new(0, 0);

    private DenoiseParams _requestedParams = DenoiseParams.DefaultBalanced();
    /// <summary>
    /// False until SetParameters runs, so the constant buffer is never written from the default
    /// preset alone.
    /// </summary>
    private bool _hasRequestedParams;

    /// <summary>
    /// Sigma map SRV, optional. Bound at PS slot 1 (after PixelShaderResources[0] = source plane).
    /// When this SRV is null, UseSigmaMap is written as 0 regardless of the requested parameters.
    /// </summary>
    private ShaderResourceView? _sigmaMapSrv;

    /// <summary>
    /// Whether the pixel shader is compiled with luma gating enabled.
    /// </summary>
    public bool UseLumaGating { get; }

    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
        Filter = Filter.MinMagMipPoint,
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Clamp,
        AddressW = TextureAddressMode.Border,
        BorderColor = Color.Black,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0,
        MaximumLod = float.MaxValue
    };

    /// <summary>
    /// Defaults to 8-bit; SetInputOutput rejects a 16-bit plane until ConfigureFormat switches
    /// this.
    /// </summary>
    private Format _ioFormat = Format.R8_UNorm;

    private readonly object _sync = new();

    public RawDenoiseGreenGuided(Ref<Device> device, IShaderCompiler shaderCompiler, bool useLumaGating = false)
        : base(device, shaderCompiler,
            new RawDenoiseGreenGuidedShaderSource(useLumaGating, ShaderResourceName, "PS"),
            new VertexShaderSourceEmbeddedResource(ShaderResourceName))
    {
        // Guards a default Ref before the constant buffer and sampler are created from
        // device.Value.
        if (device == default)
        {
            throw new ArgumentNullException(nameof(device));
        }

        UseLumaGating = useLumaGating;

        _cb = new ShaderConstantBuffer<BayerDenoiseInfo>(
            device.Value,
            new BayerDenoiseInfo(),
            ResourceUsage.Default,
            CpuAccessFlags.None,
            ResourceOptionFlags.None,
            0);

        PixelShaderConstantBuffers  = [_cb];
        VertexShaderConstantBuffers = [_cb];

        SamplerState = new SamplerState(device.Value, _samplerStateDescription);
    }

    /// <summary>Must be called BEFORE <see cref="BuildChain"/>; selects the 8- or 16-bit plane format.</summary>
    public void ConfigureFormat(ImagePixelFormatEnum inputPixelFormat)
    {
        // R16_Typeless is mapped explicitly, then any other format that needs 16-bit processing
        // also uses R16_UNorm; all the rest run as R8_UNorm.
        if (inputPixelFormat == ImagePixelFormatEnum.R16_Typeless)
        {
            _ioFormat = Format.R16_UNorm;
        }
        else
        {
            _ioFormat = inputPixelFormat.Requires16BitProcessing()
                ? Format.R16_UNorm
                : Format.R8_UNorm;
        }
    }

    public override MelraLin.Video.Core.ImageFormat InputFormat =>
        new(_ioFormat == Format.R16_UNorm
                ? ImagePixelFormatEnum.R16_Typeless
                : ImagePixelFormatEnum.R8_Typeless,
            ColorRange.Full,
            ColorSpace.Srgb);

    public override MelraLin.Video.Core.ImageFormat OutputFormat => InputFormat;

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
    public override ShaderResourceView[]? PixelShaderResources => _psResources;
    public override RenderTargetView[]? RenderTargets => _rtvs;

    public override SamplerState SamplerState { get; protected set; }

    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }
    public override ShaderResourceView[]? VertexShaderResources => null;
    public override IVertexSystem? VertexSystem => _vs;

    /// <summary>
    /// How bold the per-frame denoise should be. Pick this rather than tuning individual
    /// parameters; <see cref="DenoiseParams.FromSigma"/> adjusts the window radius and
    /// edge threshold for the given sigma.
    /// </summary>
    public enum DenoiseProfile
    {
        /// <summary>
        /// Minimal smoothing — for clean inputs, still images, or scenes where detail must be preserved.
        /// </summary>
        Preview,

        /// <summary>
        /// Default balanced profile — good for moderate noise while keeping detail.
        /// </summary>
        Balanced,

        /// <summary>
        /// High-gain profile with sigma-map — for high ISO or low-light denoise.
        /// </summary>
        HighGain,

        /// <summary>
        /// Aggressive noise suppression — larger window and Green denoise.
        /// </summary>
        Strong,

        /// <summary>
        /// Texture-preserve profile — minimal smoothing, keeps fine detail.
        /// </summary>
        TexturePreserve,
        
        /// <summary>
        /// Named archetype that approximates the original hand-tuned defaults.
        /// Use during A/B comparisons against the parametric profiles.
        /// </summary>
        Legacy,
        
        /// <summary>
        /// Tuned for mocap contours: preserves subject geometry and per-pixel silhouette detail
        /// while suppressing noise. Uses the sigma map when one is bound.
        /// </summary>
        MocapOptimized,
    }

    /// <summary>
    /// Resources created here are released before the base class; the flag is set in finally so a
    /// throwing dispose is not repeated.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _vs?.Dispose();
            SamplerState?.Dispose();
            _cb.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Must be called BEFORE <see cref="BuildChain"/>; the shader geometry depends on these dimensions.
    /// Re-callable to resize.
    /// </summary>
    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        // Size, bound resources and constants are changed together under the same lock used by
        // SetSigmaMap and SetParameters, so a frame never sees a half-updated set.
        lock (_sync)
        {
            var size = new Size(srcTexture.Texture.Description.Width,
                srcTexture.Texture.Description.Height);

            // Resize the vertex quad if needed.
            if (_vs == null || _vs.Size != size)
            {
                _vs?.Dispose();
                _vs = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size);
            }

            // Typeless and UNorm variants of the same width count as a match, so R16_Typeless
            // source with an R16_UNorm target is accepted.
            var srcFmt = srcTexture.Texture.Description.Format;
            var dstFmt = dstTexture.Texture.Description.Format;
            
            // Normalize typeless to unorm equivalent for comparison
            var normalizedSrc = NormalizeFormat(srcFmt);
            var normalizedDst = NormalizeFormat(dstFmt);

            if (normalizedSrc != normalizedDst)
            {
                throw new ArgumentException($"Source and destination formats must match (got {srcFmt} → {dstFmt})");
            }
            
            if (normalizedSrc != Format.R8_UNorm && normalizedSrc != Format.R16_UNorm)
            {
                throw new ArgumentException(
                    $"Source texture must be R8_UNorm or R16_UNorm (or R16_Typeless), got {srcFmt}");
            }

            // The format chosen by ConfigureFormat must match the incoming plane; a mismatch
            // throws instead of drawing with the wrong format.
            if (_ioFormat != normalizedSrc)
            {
                throw new InvalidOperationException(
                    $"Pipeline built for {_ioFormat} but received {srcFmt}. " +
                    "ConfigureFormat() must be called before BuildChain.");
            }

            if (srcTexture.ShaderResource == null)
            {
                throw new ArgumentException("Source texture shader resource is null", nameof(srcTexture));
            }

            if (dstTexture.RenderTarget == null)
            {
                throw new ArgumentException("Destination texture render target is null", nameof(dstTexture));
            }

            // Slot 1 is bound only when a sigma map exists, so the array has one or two entries.
            _psResources = _sigmaMapSrv != null
                ? [srcTexture.ShaderResource, _sigmaMapSrv]
                : [srcTexture.ShaderResource];
            _rtvs = [dstTexture.RenderTarget];

            Output = dstTexture;

            // Re-write the cb if a frame is already configured (Size changed but params are loaded).
            WriteConstants();
        }
    }

    /// <summary>
    /// Optional sigma map. Pass per-shadow-priors SRV; bind null to clear.
    /// The constant buffer is rewritten so UseSigmaMap follows whether a map is bound.
    /// </summary>
    public void SetSigmaMap(ShaderResourceView? sigmaMapSrv)
    {
        lock (_sync)
        {
            _sigmaMapSrv = sigmaMapSrv;
            // Before the first SetInputOutput there is no source bound; the map is only stored and
            // bound on the next SetInputOutput.
            if (_psResources is { Length: > 0 })
            {
                var src = _psResources[0];
                _psResources = _sigmaMapSrv != null ? [src, _sigmaMapSrv] : [src];
            }

            // UseSigmaMap in the buffer must follow whether a map is bound, so the constants are
            // rewritten on every change, including clearing to null.
            WriteConstants();
        }
    }

    /// <summary>
    /// Sets the per-frame Bayer parameters. Effect tuning params mirror <see cref="DenoiseParams"/>
    /// so callers can drive this directly from a config object.
    /// </summary>
    public void SetParameters(Vector2 firstRed, DenoiseParams p)
    {
        lock (_sync)
        {
            _requestedFirstRed = firstRed;
            _requestedParams = p;
            _hasRequestedParams = true;

            WriteConstants();
        }
    }

    /// <summary>
    /// Writes a fully-populated <see cref="BayerDenoiseInfo"/>, with Size/SizeInv taken from
    /// <see cref="_vs"/>. No-op if either the vertex system or the parameter set hasn't been
    /// populated yet — passes can safely call this regardless of whether SetInputOutput or
    /// SetParameters was actually called first.
    /// </summary>
    private void WriteConstants()
    {
        // Either call may come first; the buffer is written only once both the quad size and the
        // parameters are known.
        if (_vs == null || !_hasRequestedParams)
        {
            return;
        }

        var size = _vs.Size;
        var p = _requestedParams;

        _cb.Value = new BayerDenoiseInfo
        {
            Size = new Vector2(size.Width, size.Height),
            SizeInv = new Vector2(1.0f / size.Width, 1.0f / size.Height),
            FirstRed = _requestedFirstRed,
            Radius = p.Radius,
            UseSigmaMap = _sigmaMapSrv != null && p.UseSigmaMap ? 1 : 0,
            GreenDenoise = p.GreenDenoise,
            StrengthRB = p.StrengthRB,
            StrengthG = p.StrengthG,
            EpsK = p.EpsK,
            EdgeThreshold = p.EdgeThreshold,
            GreenWeight = p.GreenWeight,
            SaturationGuard = p.SaturationGuard,
            NoiseSigma = p.NoiseSigma,
        };
    }

    /// <summary>Normalizes typeless formats to their unorm equivalents for comparison.</summary>
    private static Format NormalizeFormat(Format format) => format switch
    {
        Format.R16_Typeless => Format.R16_UNorm,
        Format.R8_Typeless => Format.R8_UNorm,
        _ => format
    };

    /// <summary>
    /// Raw cb payload mirrored into the shader. Per-sigma policy is pushed in here directly
    /// from <see cref="DenoiseParams"/>; the shader reads only these fields per pixel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, Size = 80)]
    internal struct BayerDenoiseInfo : IEquatable<BayerDenoiseInfo>
    {
        /// <summary>
        /// Offsets must match the HLSL cbuffer byte for byte; reordering or resizing a field here
        /// shifts every field after it in the shader.
        /// </summary>
        public Vector2 Size;           // 0..7
        public Vector2 SizeInv;        // 8..15
        public Vector2 FirstRed;       // 16..23
        public int Radius;             // 24..27
        public int UseSigmaMap;        // 28..31
        public float GreenDenoise;     // 32..35
        public float StrengthRB;       // 36..39
        public float StrengthG;        // 40..43
        public float EpsK;             // 44..47
        public float EdgeThreshold;    // 48..51
        public float GreenWeight;      // 52..55
        public float SaturationGuard;  // 56..59
        public float NoiseSigma;       // 60..63
        /// <summary>
        /// Padding fields are not compared in Equals, so they never affect equality.
        /// </summary>
        private float _pad0;           // 64..67
        private float _pad1;           // 68..71
        private float _pad2;           // 72..75
        // Size = 80 (5x16B aligned). HLSL pads cb buffers to 16-byte boundaries, so explicit
        // padding at 64-79 keeps the C# layout bytewise-aligned with the shader view.

        public bool Equals(BayerDenoiseInfo other) =>
            Size.Equals(other.Size) &&
            SizeInv.Equals(other.SizeInv) &&
            FirstRed.Equals(other.FirstRed) &&
            Radius.Equals(other.Radius) &&
            UseSigmaMap.Equals(other.UseSigmaMap) &&
            GreenDenoise.Equals(other.GreenDenoise) &&
            StrengthRB.Equals(other.StrengthRB) &&
            StrengthG.Equals(other.StrengthG) &&
            EpsK.Equals(other.EpsK) &&
            EdgeThreshold.Equals(other.EdgeThreshold) &&
            GreenWeight.Equals(other.GreenWeight) &&
            SaturationGuard.Equals(other.SaturationGuard) &&
            NoiseSigma.Equals(other.NoiseSigma);

        public override bool Equals(object? obj) => obj is BayerDenoiseInfo other && Equals(other);

        /// <summary>
        /// Hashes only a subset of fields; equal values still hash equally, so the result stays
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode() =>
            HashCode.Combine(Size, SizeInv, FirstRed, Radius, UseSigmaMap,
                GreenDenoise, StrengthRB, StrengthG);
    }

    /// <summary>
    /// Tuning parameters for the denoise pass.
    /// </summary>
    public struct DenoiseParams
    {
        /// <summary>
        /// Kernel half-width.
        /// </summary>
        public int Radius;

        /// <summary>
        /// When true, the sigma map from <see cref="RawDenoiseGreenGuided.SetSigmaMap"/> is used
        /// if one is bound.
        /// </summary>
        public bool UseSigmaMap;

        /// <summary>
        /// Noise prior σ.
        /// </summary>
        public float NoiseSigma;

        /// <summary>Window aggressiveness. 1.5 gentle, 2.0–2.5 aggressive. Higher = easier to flatten.</summary>
        public float EpsK;

        /// <summary>
        /// Headroom multiplier on the noise floor.
        /// </summary>
        public float EdgeThreshold;

        /// <summary>How strongly Luma steers R/B interpolation. 0 = average, 1+ = aggressive.</summary>
        public float GreenWeight;

        /// <summary>Optional Green denoise as a fraction of NoiseSigma. 0 disables.</summary>
        public float GreenDenoise;

        /// <summary>R/B blend depth.</summary>
        public float StrengthRB;

        /// <summary>G denoise blend depth.</summary>
        public float StrengthG;

        /// <summary>Floor on per-pixel luma weight to protect saturated/blown-out regions.</summary>
        public float SaturationGuard;
        
        /// <summary>
        /// Minimal smoothing — for clean inputs, still images, or scenes where detail must be preserved.
        /// </summary>
        public static DenoiseParams DefaultPreview() => new()
        {
            Radius = 1,
            UseSigmaMap = false,
            NoiseSigma = 0.010f,
            EpsK = 1.8f,
            EdgeThreshold = 0.22f,
            GreenWeight = 1.00f,
            GreenDenoise = 0.00f,
            StrengthRB = 0.85f,
            StrengthG = 0.15f,
            SaturationGuard = 0.05f,
        };

        /// <summary>
        /// Default balanced profile — good for moderate noise while keeping detail.
        /// </summary>
        public static DenoiseParams DefaultBalanced() => new()
        {
            Radius = 2,
            UseSigmaMap = false,
            NoiseSigma = 0.016f,
            EpsK = 1.9f,
            EdgeThreshold = 0.30f,
            GreenWeight = 1.00f,
            GreenDenoise = 0.25f,
            StrengthRB = 1.00f,
            StrengthG = 0.35f,
            SaturationGuard = 0.05f,
        };

        /// <summary>
        /// High-gain profile with sigma-map — for high ISO or low-light denoise.
        /// </summary>
        public static DenoiseParams DefaultHighGain() => new()
        {
            Radius = 3,
            UseSigmaMap = true,
            NoiseSigma = 0.028f,
            EpsK = 2.0f,
            EdgeThreshold = 0.36f,
            GreenWeight = 1.20f,
            GreenDenoise = 0.35f,
            StrengthRB = 1.20f,
            StrengthG = 0.40f,
            SaturationGuard = 0.06f,
        };

        public static DenoiseParams DefaultTexturePreserve() => new()
        {
            Radius = 1,
            UseSigmaMap = false,
            NoiseSigma = 0.008f,
            EpsK = 1.6f,
            EdgeThreshold = 0.24f,
            GreenWeight = 0.90f,
            GreenDenoise = 0.00f,
            StrengthRB = 0.75f,
            StrengthG = 0.10f,
            SaturationGuard = 0.05f,
        };

        /// <summary>
        /// Named archetype that approximates the original hard-coded defaults
        /// (Radius=2 + EdgeThreshold=0.3 + GreenWeight=1.0 + NoiseSigma=0.05).
        /// Use during A/B comparisons against the parametric profiles.
        /// </summary>
        public static DenoiseParams DefaultLegacy(float legacyNoiseLevel = 0.05f,
            float legacyEdgeThreshold = 0.30f,
            float legacyGreenWeight = 1.0f) => new()
        {
            Radius = 2,
            UseSigmaMap = false,
            NoiseSigma = legacyNoiseLevel,
            EpsK = 1.0f,
            EdgeThreshold = legacyEdgeThreshold,
            GreenWeight = legacyGreenWeight,
            GreenDenoise = 0.00f,
            StrengthRB = 1.00f,
            StrengthG = 0.15f,
            SaturationGuard = 0.05f,
        };

        /// <summary>
        /// Aggressive noise suppression — larger window and Green denoise for heavy-noise sources.
        /// </summary>
        public static DenoiseParams DefaultStrong() => new()
        {
            Radius = 3,
            UseSigmaMap = true,
            NoiseSigma = 0.024f,
            EpsK = 2.2f,
            EdgeThreshold = 0.26f,
            GreenWeight = 1.15f,
            GreenDenoise = 0.55f,
            StrengthRB = 1.60f,
            StrengthG = 0.65f,
            SaturationGuard = 0.06f,
        };
        
        /// <summary>
        /// Tuned for mocap contours: preserves subject geometry and per-pixel silhouette detail
        /// while suppressing noise. Uses the sigma map and leaves Green undenoised.
        /// </summary>
        public static DenoiseParams DefaultMocapOptimized() => new()
        {
            Radius = 1,
            UseSigmaMap = true,
            NoiseSigma = 0.010f,
            EpsK = 1.6f,
            EdgeThreshold = 0.20f,
            GreenWeight = 1.00f,
            GreenDenoise = 0.00f,
            StrengthRB = 0.50f,
            StrengthG = 0.00f,
            SaturationGuard = 0.05f,
        };
        
        /// <summary>
        /// Picks a sensible parameter set for the given noise level. Lower sigma stops earlier
        /// so fine detail survives; higher sigma needs more aggressive smoothing to win.
        /// Caller can always hand-tune via direct field assignment afterwards.
        /// </summary>
        /// <param name="sigma">
        /// Noise σ in linear-light units, clamped to 0–0.08.
        /// </param>
        /// <param name="profile">
        /// Selects the looseness of the denoise. <see cref="DenoiseProfile.Balanced"/> is a safe default;
        /// <see cref="DenoiseProfile.Legacy"/> approximates the original hand-tuned defaults so A/B
        /// comparisons against the previous behavior are easy.
        /// </param>
        public static DenoiseParams FromSigma(float sigma, DenoiseProfile profile = DenoiseProfile.Balanced)
        {
            // Sigma outside 0..0.08 is clamped first, so every later threshold works on the
            // clamped value.
            sigma = MathUtil.Clamp(sigma, 0f, 0.08f);

            var p = profile switch
            {
                DenoiseProfile.Preview => DefaultPreview(),
                DenoiseProfile.Balanced => DefaultBalanced(),
                DenoiseProfile.HighGain => DefaultHighGain(),
                DenoiseProfile.TexturePreserve => DefaultTexturePreserve(),
                DenoiseProfile.Legacy => DefaultLegacy(),
                DenoiseProfile.Strong => DefaultStrong(),
                DenoiseProfile.MocapOptimized => DefaultMocapOptimized(),
                _ => DefaultBalanced()
            };

            // The preset's own NoiseSigma is always replaced by the measured value.
            p.NoiseSigma = sigma;

            // Sigma nudges Radius (high noise needs a bigger window to win) and EdgeThreshold
            // (low noise needs strong detail preservation).
            if (sigma <= 0.010f)
            {
                // Radius never drops below 1, so Preview at radius 1 stays at 1.
                p.Radius = Math.Max(1, p.Radius - 1);
                p.EdgeThreshold = 0.22f;
            }
            else if (sigma >= 0.030f)
            {
                // Radius is capped at 4, so HighGain and Strong at radius 3 grow only to 4.
                p.Radius = Math.Min(4, p.Radius + 1);
                p.EdgeThreshold = 0.36f;
            }

            return p;
        }
    }
}
