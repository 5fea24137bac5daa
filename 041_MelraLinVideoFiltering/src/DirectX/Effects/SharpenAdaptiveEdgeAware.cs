/*
 * Runs a single-pass pixel shader from an embedded HLSL resource, reading a source texture and
 * writing a destination texture, with its tuning values held in a constant buffer. Each public
 * property clamps its value, writes it into that buffer and flags the change as external.
 * SetInputOutput binds the textures and rebuilds the full-screen vertex system when the size
 * changes. It also sets the pixel size and, when auto compensation is on, rescales radius, spatial
 * sigma and epsilon from a stored 1080p baseline. The baseline is captured on the first call,
 * after external changes, or by CalibrateResolutionBaseline.
 */
using System;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Types;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class SharpenAdaptiveEdgeAware: EffectSinglePassDxShader, IEffectPassDxShaderWithInputResources, IEffectSimple, IEffectProcessor
{
   private const string ShaderResourceName = "DirectX.Effects.SharpenAdaptiveEdgeAware.hlsl";

   public enum ModeEnum
   {
      ABF = 0,
      /// <summary>
      /// Adaptive Guided Filtering
      /// </summary>
      AGF = 1
   } // 0 = ABF, 1 = AGF

   /// <summary>
   /// PixelSize plus an unused Vector2 fill 16 bytes, one constant-buffer register. Equality and
   /// hashing look only at PixelSize.
   /// </summary>
   private struct EnvParams: IEquatable<EnvParams>
   {
      public Vector2 PixelSize;
      private Vector2 _unused;

      public bool Equals(EnvParams other) => PixelSize.Equals(other.PixelSize);

      public override bool Equals(object obj)
      {
         if (obj is EnvParams value)
         {
            return Equals(value);
         }

         return false;
      }

      public override int GetHashCode() => PixelSize.GetHashCode();
   }

   /// <summary>
   /// Two ints, eight floats and the trailing Vector2 pad total 48 bytes, a multiple of the 16
   /// bytes required for constant buffers. Equality and hashing ignore the pad.
   /// </summary>
   private struct AdaptiveParams: IEquatable<AdaptiveParams>
   {
      public int Mode; // 0 = ABF, 1 = AGF
      public int Radius;
      public float SigmaSpatial;
      public float SigmaRange;
      public float Epsilon;
      public float EdgeAdapt;
      public float Strength;
      public float SlopeBoost;
      public float SatProtect;
      public float NoiseSigma;
      private Vector2 _pad;

      /// <summary>
      /// Values for a new instance: AGF mode with radius 5. These also become the baseline if
      /// nothing is calibrated before the first SetInputOutput.
      /// </summary>
      public static AdaptiveParams Default()
      {
         return new AdaptiveParams
         {
            Mode = 1, // AGF
            Radius = 5,
            SigmaSpatial = 3.0f,
            SigmaRange = 0.08f,
            Epsilon = 0.0010f,
            EdgeAdapt = 1.5f,
            Strength = 1.0f,
            SlopeBoost = 0.2f,
            SatProtect = 0.15f,
            NoiseSigma = 0.01f
         };
      }
      public bool Equals(AdaptiveParams other)
      {
         return Mode == other.Mode && Radius == other.Radius && SigmaSpatial.Equals(other.SigmaSpatial) && SigmaRange.Equals(other.SigmaRange) && Epsilon.Equals(other.Epsilon) && EdgeAdapt.Equals(other.EdgeAdapt) && Strength.Equals(other.Strength) && SlopeBoost.Equals(other.SlopeBoost) && SatProtect.Equals(other.SatProtect) && NoiseSigma.Equals(other.NoiseSigma);
      }

      public override bool Equals(object obj)
      {
         if (obj is AdaptiveParams value)
         {
            return Equals(value);
         }

         return false;
      }

      public override int GetHashCode()
      {
         return (((((((((Mode * 397) ^ Radius) * 397 ^ SigmaSpatial.GetHashCode()) * 397 ^ SigmaRange.GetHashCode()) * 397 ^ Epsilon.GetHashCode()) * 397 ^ EdgeAdapt.GetHashCode()) * 397 ^ Strength.GetHashCode()) * 397 ^ SlopeBoost.GetHashCode()) * 397 ^ SatProtect.GetHashCode()) * 397 ^ NoiseSigma.GetHashCode();
      }
   }

   private readonly ShaderConstantBuffer<EnvParams> _env;
   private readonly ShaderConstantBuffer<AdaptiveParams> _params;
   /// <summary>
   /// Linear filtering with clamped addressing. BorderColor is only read in Border address mode, so
   /// it has no effect here.
   /// </summary>
   private readonly SamplerStateDescription _samplerStateDescription = new()
   {
      Filter = Filter.MinMagMipLinear,
      AddressU = TextureAddressMode.Clamp,
      AddressV = TextureAddressMode.Clamp,
      AddressW = TextureAddressMode.Clamp,
      BorderColor = Color.Red,
      ComparisonFunction = Comparison.Never,
      MinimumLod = 0,
      MaximumLod = float.MaxValue
   };

   private ShaderResourceView[] _pixelShaderResources;
   private RenderTargetView[] _renderTargets;
   private VertexSystemFullScreenPosUv _vertexSystem;
   private bool _isDisposed;

   // Resolution-aware parameter adaptation
   private bool _hasBaseline;
   /// <summary>
   /// Auto compensation treats this set as tuned for 1920x1080. Live values are derived from this
   /// copy, not from the previous result, so repeated calls at one size give the same values.
   /// </summary>
   private AdaptiveParams _baseline1080p;
   /// <summary>
   /// On by default. When false, SetInputOutput leaves the buffer exactly as the properties set it.
   /// </summary>
   private bool _autoResolutionCompensation = true;
   /// <summary>
   /// Set by every property setter and cleared when SetInputOutput snapshots the baseline.
   /// </summary>
   private bool _parametersSetExternally;

   private ImageFormat _inputFormat;
   private ImageFormat _outputFormat;

   /// <summary>
   /// Both shader stages come from the same embedded HLSL file, with entry points PS and VS.
   /// </summary>
   public SharpenAdaptiveEdgeAware(Ref<Device> device, IShaderCompiler shaderCompiler)
      : base(device, shaderCompiler, new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
         new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"))
   {
      _env = new ShaderConstantBuffer<EnvParams>(device.Value, new EnvParams());
      _params = new ShaderConstantBuffer<AdaptiveParams>(device.Value, AdaptiveParams.Default());
      SamplerState = new SamplerState(device.Value, _samplerStateDescription);

      // The pixel shader gets both buffers; the vertex shader gets only the pixel-size buffer.
      PixelShaderConstantBuffers = [_env, _params];
      VertexShaderConstantBuffers = [_env];

      _inputFormat = new ImageFormat(
         ImagePixelFormatEnum.R8G8B8A8,
         MotionCatalyst.DomainModel.Video.ColorRange.Full,
         MotionCatalyst.DomainModel.Video.ColorSpace.BT709);
      _outputFormat = _inputFormat;
   }

   public override IShaderBuffer[] PixelShaderConstantBuffers { get; }
   public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

   public override ShaderResourceView[] VertexShaderResources => null;

   public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources;

   public override RenderTargetView[] RenderTargets => _renderTargets;

   public override SamplerState SamplerState { get; protected set; }

   public override IVertexSystem VertexSystem => _vertexSystem;

   public override ImageFormat InputFormat => _inputFormat;

   public override ImageFormat OutputFormat => _outputFormat;

   public bool AutoResolutionCompensation
   {
      get => _autoResolutionCompensation;
      set => _autoResolutionCompensation = value;
   }

   /// <summary>
   /// Takes all current buffer values as the baseline, including any that an earlier adaptation
   /// wrote. Any property change after this replaces the baseline again on the next SetInputOutput.
   /// </summary>
   public void CalibrateResolutionBaseline()
   {
      _baseline1080p = _params.Value;
      _hasBaseline = true;
   }

   public ModeEnum FilterMode
   {
      get => (ModeEnum)_params.Value.Mode;
      set
      {
         _parametersSetExternally = true;
         // The buffer value is a struct, so it is copied, changed and written back as a whole.
         var p = _params.Value; p.Mode = (int)value; _params.Value = p;
      }
   }
   public int Radius
   {
      get => _params.Value.Radius;
      set
      {
         _parametersSetExternally = true;
         // The accepted range here is 1 to 8, though auto compensation later writes radii from 3
         // up to 32 into the buffer.
         var p = _params.Value; p.Radius = Math.Clamp(value, 1, 8); _params.Value = p;
      }
   }
   public float SigmaSpatial
   {
      get => _params.Value.SigmaSpatial;
      set
      {
         _parametersSetExternally = true;
         var p = _params.Value; p.SigmaSpatial = Math.Max(0.5f, value); _params.Value = p;
      }
   }
   public float SigmaRange
   {
      get => _params.Value.SigmaRange;
      set
      {
         _parametersSetExternally = true;
         var p = _params.Value; p.SigmaRange = Math.Max(0.0001f, value); _params.Value = p;
      }
   }

   // ReSharper disable once MemberHidesStaticFromOuterClass
   public float Epsilon
   {
      get => _params.Value.Epsilon;
      set
      {
         _parametersSetExternally = true;
         var p = _params.Value; p.Epsilon = Math.Max(1e-6f, value); _params.Value = p;
      }
   }
   public float EdgeAdapt
   {
      get => _params.Value.EdgeAdapt;
      set
      {
         _parametersSetExternally = true;
         var p = _params.Value; p.EdgeAdapt = Math.Clamp(value, 0.0f, 10.0f); _params.Value = p;
      }
   }
   public float Strength
   {
      get => _params.Value.Strength;
      set
      {
         _parametersSetExternally = true;
         // Strength is the only setter without a clamp, so negative or very large values reach the
         // shader as given.
         var p = _params.Value; p.Strength = value; _params.Value = p;
      }
   }
   public float SlopeBoost
   {
      get => _params.Value.SlopeBoost;
      set
      {
         _parametersSetExternally = true;
         var p = _params.Value; p.SlopeBoost = Math.Clamp(value, 0.0f, 2.0f); _params.Value = p;
      }
   }
   public float SaturationGuard
   {
      get => _params.Value.SatProtect;
      set
      {
         _parametersSetExternally = true;
         var p = _params.Value; p.SatProtect = Math.Clamp(value, 0.0f, 1.0f); _params.Value = p;
      }
   }
   public float NoiseSigma
   {
      get => _params.Value.NoiseSigma;
      set
      {
         _parametersSetExternally = true;
         var p = _params.Value; p.NoiseSigma = Math.Max(0f, value); _params.Value = p;
      }
   }

   /// <summary>
   /// Scales by the square root of the pixel-count ratio to 1920x1080. For example, 3840x2160 gives
   /// sqrt(4) = 2, turning 0.5 into 1.0, while 1280x720 gives about 0.667. Because it assigns
   /// through Strength, the next SetInputOutput takes the result into the baseline.
   /// </summary>
   public void SetNormalizedStrength(float baseStrength1080p, int width, int height)
   {
      float padded = MathF.Sqrt(width * height / (1920.0f * 1080.0f));
      Strength = baseStrength1080p * padded;
   }

   /// <summary>
   /// _isDisposed makes repeat calls do nothing. base.Dispose runs in finally even if releasing the
   /// sampler, vertex system or buffers throws.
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
         _env.Dispose();
         _params.Dispose();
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

      // Size comes from the source texture, not the destination. The vertex system, pixel size and
      // resolution scaling all use it.
      Size size = new(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
      if (_vertexSystem == null || _vertexSystem.Size != size)
      {
         _vertexSystem?.Dispose();
         _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size);
      }

      _pixelShaderResources = [srcTexture.ShaderResource];
      _renderTargets = [dstTexture.RenderTarget];

      // Texel size in UV units; for example, 1920x1080 gives about (0.00052, 0.00093).
      _env.Value = new EnvParams
      {
         PixelSize = new Vector2(1.0f / size.Width, 1.0f / size.Height)
      };

      // Resolution-aware parameter adaptation
      if (_autoResolutionCompensation)
      {
         // Snapshot baseline only after external parameter changes (e.g., preset/slider updates)
         if (_parametersSetExternally)
         {
            _baseline1080p = _params.Value;
            _hasBaseline = true;
            // Clearing the flag makes later calls at other sizes reuse this baseline rather than
            // snapshotting adapted values.
            _parametersSetExternally = false;
         }

         // Fallback: if never calibrated, use current parameters as baseline
         if (!_hasBaseline)
         {
            _baseline1080p = _params.Value;
            _hasBaseline = true;
         }

         // Scale relative to 1920x1080
         float scale = (float)size.Width;
         float scale2 = (float)size.Height;
         // Takes the smaller ratio so the tighter dimension decides. 3840x2160 gives 2.0, 1280x720
         // about 0.667, and 2560x1080 gives 1.0 because the height limits it.
         float minDimScale = MathF.Min(scale / 1920.0f, scale2 / 1080.0f);
         // Floored at 0.6 but not capped, so 960x540 (0.5) is treated as 0.6 while large frames
         // scale up freely.
         float adjusted = Math.Max(minDimScale, 0.6f);

         // Clone baseline and adapt
         AdaptiveParams adapted = _baseline1080p;

         // 1) Radius: round and clamp
         int baseRadius = _baseline1080p.Radius;
         // With baseline radius 5, 3840x2160 gives round(10) = 10 and 1280x720 gives round(3.33) =
         // 3. No adapted radius falls below 3, even for a baseline of 1 or 2.
         int newRadius = Math.Clamp((int)MathF.Round(baseRadius * adjusted), 3, 32);
         adapted.Radius = newRadius;

         // 2) Spatial sigma: scale proportional to radius change
         float baseSigmaS = _baseline1080p.SigmaSpatial;
         // Uses the ratio actually reached after rounding and clamping, so 5 to 10 turns sigma 3.0
         // into 6.0. Max(1, ...) keeps the divisor nonzero.
         float sigmaScale = newRadius / MathF.Max(1.0f, (float)baseRadius);
         adapted.SigmaSpatial = Math.Max(0.5f, baseSigmaS * sigmaScale);

         // 3) Amount/edge-gain: keep dimensionless EdgeAdapt and SlopeBoost as-is

         // Strength stays as in the baseline
         adapted.Strength = _baseline1080p.Strength;

         // 4) Guided filter epsilon scaling
         if (adapted.Mode == (int)ModeEnum.AGF)
         {
            // Image is ~adjusted times smaller in each dim
            float varianceScaleFactor = 1.0f; // ~ (1/adjusted)^2;

            // Kernel area reduction compensation
            int baselineKernelArea = (2 * baseRadius + 1) * (2 * baseRadius + 1);
            int newKernelArea = (2 * newRadius + 1) * (2 * newRadius + 1);
            // Capped at 1, so epsilon shrinks on smaller frames and keeps its baseline value on
            // larger ones. For example, radius 5 to 3 gives 49/121, about 0.405, turning 0.0010
            // into about 0.000405.
            float kernelAreaCompensation = MathF.Min(1.0f, (float)newKernelArea / (float)baselineKernelArea);

            float adjustedEps = _baseline1080p.Epsilon * varianceScaleFactor * kernelAreaCompensation;
            // In ABF mode epsilon keeps the baseline value copied with the rest of the struct.
            adapted.Epsilon = Math.Max(1e-6f, adjustedEps);
         }

         // This write bypasses the property setters, so it does not set _parametersSetExternally.
         _params.Value = adapted;
      }

      // Update connections
      _inputFormat = new ImageFormat(
         srcTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float ? ImagePixelFormatEnum.R16G16B16A16Float : ImagePixelFormatEnum.R8G8B8A8,
         MotionCatalyst.DomainModel.Video.ColorRange.Full,
         MotionCatalyst.DomainModel.Video.ColorSpace.BT709);

      // Input and output share the source's pixel format: a 16-bit float source stays float, and
      // anything else is reported as R8G8B8A8.
      _outputFormat = new ImageFormat(
         srcTexture.Texture.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float ? ImagePixelFormatEnum.R16G16B16A16Float : ImagePixelFormatEnum.R8G8B8A8,
         MotionCatalyst.DomainModel.Video.ColorRange.Full,
         MotionCatalyst.DomainModel.Video.ColorSpace.BT709);

      // Set last, once bindings, constants and formats already match the new textures.
      Output = dstTexture;
   }
}
