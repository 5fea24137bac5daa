/*
 * Sets up a single-pass Direct3D 11 effect that renders one source texture into one destination
 * target, using a vertex and pixel shader from an embedded HLSL resource compiled for shader model
 * 4.0. Two constant buffers are bound to both stages: Env, which holds the size of one source
 * pixel in texture coordinates, and Params, which holds a luminance weight vector. SetInputOutput
 * must run before VertexSystem is read. Under a lock, it rebuilds the full-screen vertex system
 * when the source size changes, recomputes Env from that size, and fills the resource, target and
 * format fields. Dispose releases the vertex system, sampler and both buffers before the base
 * class.
 */
using System;
using System.Linq;
using System.Threading;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using Device = SharpDX.Direct3D11.Device;
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using ImageFormat = MelraLin.Video.Core.ImageFormat;
using Vector2 = SharpDX.Vector2;
// ReSharper disable InconsistentNaming

#pragma warning disable CS1591

namespace MelraLin.Video.Filtering.DirectX.Effects
{

    internal sealed partial class ShowEdges
    {

      /// <summary>
      /// Two Vector2 fields make Env exactly 16 bytes, one constant-buffer register. The unused
      /// field only pads the struct and is left out of equality and hashing.
      /// </summary>
      internal readonly struct Env : IEquatable<Env>
      {
        /// <summary>
        /// The padding field is set to zero so the bytes uploaded for it have a defined value.
        /// </summary>
        public Env(Vector2 pixelSize)
        {
          PixelSize = pixelSize;
          unused = default;
        }

        public readonly Vector2 PixelSize;
        public readonly Vector2 unused;

        /// <summary>
        /// Only PixelSize is compared, so two Env values that differ only in the padding count as
        /// equal, which matches GetHashCode.
        /// </summary>
        public bool Equals(Env other)
        {
          return PixelSize.Equals(other.PixelSize);
        }

        public override bool Equals(object? obj)
        {
          if (obj is null) return false;
          return obj is Env env && Equals(env);
        }

        public override int GetHashCode()
        {
          return PixelSize.GetHashCode();
        }

        public static bool operator ==(Env left, Env right) => left.Equals(right);
        public static bool operator !=(Env left, Env right) => !left.Equals(right);

      }

      internal struct Params : IEquatable<Params>
      {
        public readonly Vector4 Luminance;

        /// <summary>
        /// The weights 0.30, 0.59 and 0.11 for red, green and blue add up to 1.0. A grey input such
        /// as (0.5, 0.5, 0.5) therefore weighs to 0.5. The fourth component is 1.
        /// </summary>
        public Params(VideoShowEdgesFilter filterSettingps)
        {
          Luminance = new Vector4(0.30f, 0.59f, 0.11f, 1.0f);
        }

        /// <summary>
        /// PrintMembers returns true, so the result is "Params { Luminance = " followed by the
        /// vector's text, then " }".
        /// </summary>
        public override readonly string ToString()
        {
          var builder = new System.Text.StringBuilder();
          builder.Append("Params");
          builder.Append(" { ");
          if (PrintMembers(builder))
            builder.Append(' ');
          builder.Append('}');
          return builder.ToString();
        }

        private readonly bool PrintMembers(System.Text.StringBuilder builder)
        {
          builder.Append("Luminance = ");
          builder.Append(Luminance.ToString());
          return true;
        }

        public static bool operator !=(Params left, Params right) => !(left == right);

        public static bool operator ==(Params left, Params right) => left.Equals(right);

        /// <summary>
        /// Hashing and equality both use the default Vector4 comparer, so equal values always
        /// produce equal hashes.
        /// </summary>
        public override readonly int GetHashCode()
        {
          return System.Collections.Generic.EqualityComparer<Vector4>.Default.GetHashCode(Luminance);
        }

        public override readonly bool Equals([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] object? obj)
        {
          return obj is Params params1 && Equals(params1);
        }

        public readonly bool Equals(Params other)
        {
          return System.Collections.Generic.EqualityComparer<Vector4>.Default.Equals(Luminance, other.Luminance);
        }
      }
    }

    internal sealed partial class ShowEdges : EffectSinglePassDxShader, IEffectSimple, IEffect, IDisposable, IEffectPassDxShaderWithInputResources, IEffectPassDxShader, IEffectPass, IEffectProcessor, IEffectInputOutput
    {
      private const string ShaderResourceName = "DirectX.Effects.ShowEdges.hlsl";

      private readonly ShaderConstantBuffer<Env> _env;

      private bool _isDisposed;


      private ShaderResourceView[]? _pixelShaderResources;
      private RenderTargetView[]? _renderTargets;
      private VertexSystemFullScreenPosUv? _vertexSystem;
      private ImageFormat _inputFormat;
      private ImageFormat _outputFormat;

      public ShaderConstantBuffer<Params> Parameters { get; }

      /// <summary>
      /// Clamp on U and V makes coordinates just outside the image read the nearest edge texel
      /// rather than the black border colour.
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

      public ShowEdges(global::TelnoRen.Utilities.Ref.Ref<global::SharpDX.Direct3D11.Device> device, IShaderCompiler shaderCompiler) : base(device, shaderCompiler,
        new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
        new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
        null, "vs_4_0", "ps_4_0", "cs_5_0")
      {
        Parameters = new ShaderConstantBuffer<Params>(device.Value, default);

        _env = new ShaderConstantBuffer<Env>(device.Value, default);

        // Both stages receive the same two buffers in the same order, with Env first.
        PixelShaderConstantBuffers = [_env, Parameters];
        VertexShaderConstantBuffers = [_env, Parameters];

        SamplerState = new SamplerState(device.Value, _samplerStateDescription);

        _inputFormat = new ImageFormat(ImagePixelFormatEnum.kRGBA, ColorRange.Full, ColorSpace.Bt709);
        _outputFormat = new ImageFormat(ImagePixelFormatEnum.kRGBA, ColorRange.Full, ColorSpace.Bt709);
      }

      public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

      public override ShaderResourceView[]? PixelShaderResources => _pixelShaderResources;

      public override RenderTargetView[]? RenderTargets => _renderTargets;

      public override SamplerState SamplerState { get; protected set; }

      public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

      public override ShaderResourceView[]? VertexShaderResources => null;

      public override IVertexSystem VertexSystem => _vertexSystem!;

      public override ImageFormat InputFormat => _inputFormat;


      public override ImageFormat OutputFormat => _outputFormat;

      /// <summary>
      /// Dispose can be called more than once; after the first call the rest do nothing. _env is
      /// created by this effect, so it is released here along with the other resources.
      /// </summary>
      public override void Dispose()
      {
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
          base.Dispose();
          _isDisposed = true;
        }
      }

      private readonly Lock _syncRoot = new();

      public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
      {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        // The lock keeps the vertex-system swap and the Env update from interleaving between
        // concurrent callers.
        using var scope = _syncRoot.EnterScope();
        // Check if we need to renew the vertex buffer
        var size = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
        // The vertex system is replaced only when the source width or height differs from the size
        // it was built for.
        if (_vertexSystem == null || _vertexSystem.Size != size)
        {
          _vertexSystem?.Dispose();
          _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes!, size);
        }

        // PixelSize is the reciprocal of the source dimensions; for 1920x1080 it is about
        // (0.000521, 0.000926), one pixel's step in texture coordinates. It is recomputed on every
        // call, so the buffer always matches the current source.
        var env = new Env(1 / new Vector2(size.Width, size.Height));
        _env.Value = env;

        // Input
        _pixelShaderResources = [srcTexture.ShaderResource];
        _renderTargets = [dstTexture.RenderTarget];

        // Half-float RGBA sources are tagged kRGBA_Srgb and all other formats kRGBA. Input and
        // output share the result.
        var pixelFormat = srcTexture.Texture.Description.Format == Format.R16G16B16A16_Float ? ImagePixelFormatEnum.kRGBA_Srgb : ImagePixelFormatEnum.kRGBA;
        _inputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);
        _outputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);
        // Output is assigned last, once the resources, targets and formats for this pass are in
        // place.
        Output = dstTexture;
      }

    }
}
