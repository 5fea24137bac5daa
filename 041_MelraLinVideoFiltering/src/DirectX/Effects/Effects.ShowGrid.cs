/*
 * Sets up a single-pass Direct3D 11 effect that draws one source texture into one destination
 * render target, using a vertex and pixel shader from an embedded HLSL resource. The constructor
 * creates one constant buffer, shared by both shader stages, and a linear sampler with a black
 * border. SetInputOutput must run before VertexSystem is read, because that property stays null
 * until then. That call builds the full-screen vertex system sized to the source and fills the
 * resource, target and format fields that the overridden properties expose. The parameter struct
 * has no members, so UpdateParameters only resets that buffer and keeps the filter settings in
 * FilterValues.
 */
using System;
using System.Linq;
using System.Threading;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using Device = SharpDX.Direct3D11.Device;
using ImageFormat = MelraLin.Video.Core.ImageFormat;

namespace MelraLin.Video.Filtering.DirectX.Effects
{
  internal sealed partial class ShowGrid
  {
    /// <summary>
    /// Size 16 keeps the struct at the 16-byte multiple Direct3D 11 requires for a constant buffer,
    /// even though it declares no fields.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 16)]
    internal struct Params : IEquatable<Params>
    {
      /// <summary>
      /// PrintMembers returns false, so no extra space is added and the result is "Params", then "
      /// { ", then "}", giving "Params { }".
      /// </summary>
      public override readonly string ToString()
      {
        var builder = new System.Text.StringBuilder();
        builder.Append("Params");
        builder.Append(" { ");
        if (this.PrintMembers(builder))
          builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
      }

      private readonly bool PrintMembers(System.Text.StringBuilder builder)
      {
        return false;
      }

      public static bool operator !=(Params left, Params right) => !(left == right);

      public static bool operator ==(Params left, Params right) => left.Equals(right);

      /// <summary>
      /// Every instance has the same (empty) contents, so a constant hash matches an Equals that
      /// reports all values equal.
      /// </summary>
      public override readonly int GetHashCode()
      {
        return 0;
      }

      public override readonly bool Equals([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] object? obj)
      {
        return obj is Params params1 && this.Equals(params1);
      }

      public readonly bool Equals(Params other)
      {
        return true;
      }
    }
  }

  internal sealed partial class ShowGrid : EffectSinglePassDxShader, IEffectSimple, IEffect, IDisposable, IEffectPassDxShaderWithInputResources, IEffectPassDxShader, IEffectPass, IEffectProcessor, IEffectInputOutput
  {
    private const string ShaderResourceName = "DirectX.Effects.ShowGrid.hlsl";

    private bool _isDisposed;


    private ShaderResourceView[]? _pixelShaderResources;
    private RenderTargetView[]? _renderTargets;
    private VertexSystemFullScreenPosUv? _vertexSystem;
    private ImageFormat _inputFormat;
    private ImageFormat _outputFormat;



    /// <summary>
    /// Border addressing with a black border colour makes any sample whose coordinates fall outside
    /// the texture return black, not an edge texel.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
      Filter = Filter.MinMagMipLinear,
      AddressU = TextureAddressMode.Border,
      AddressV = TextureAddressMode.Border,
      AddressW = TextureAddressMode.Border,
      BorderColor = Color.Black,
      ComparisonFunction = Comparison.Never,
      MinimumLod = 0,
      MaximumLod = float.MaxValue
    };

    public ShaderConstantBuffer<Params> Parameters { get; }
    public VideoShowGridFilter FilterValues { get; private set; }

    public ShowGrid(global::TelnoRen.Utilities.Ref.Ref<global::SharpDX.Direct3D11.Device> device, IShaderCompiler shaderCompiler) : base(device, shaderCompiler,
        new PixelShaderSourceEmbeddedResource(ShaderResourceName, "PS"),
        new VertexShaderSourceEmbeddedResource(ShaderResourceName, "VS"),
        null, "vs_5_0", "ps_5_0", "cs_5_0")
    {
      // For Shader Model 5.0
      Parameters = new ShaderConstantBuffer<Params>(device.Value, default);

      // The same buffer instance is bound to the pixel and vertex stages, so one upload serves
      // both.
      PixelShaderConstantBuffers = [Parameters];
      VertexShaderConstantBuffers = [Parameters];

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
    /// The flag turns repeated calls into no-ops. The finally block makes base cleanup and the flag
    /// run even if releasing one of the resources throws.
    /// </summary>
    public override void Dispose()
    {
      if (_isDisposed) return;
      try
      {
        _vertexSystem?.Dispose();
        SamplerState?.Dispose();
        Parameters.Dispose();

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
      
      // The lock serialises concurrent calls, so two callers cannot dispose and replace the vertex
      // system at the same time.
      using var scope = _syncRoot.EnterScope();
      // Check if we need to renew the vertex buffer
      var size = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
      // The vertex system is rebuilt only when the source dimensions change. For example, two
      // 1920x1080 sources in a row reuse it, while a following 1280x720 source disposes it and
      // creates a new one.
      if (_vertexSystem == null || _vertexSystem.Size != size)
      {
        _vertexSystem?.Dispose();
        _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes!, size);
      }

      // Input
      _pixelShaderResources = [srcTexture.ShaderResource];
      _renderTargets = [dstTexture.RenderTarget];

      // Half-float RGBA sources are tagged kRGBA_Srgb and every other format kRGBA. Input and
      // output always share the chosen format.
      var pixelFormat = srcTexture.Texture.Description.Format == Format.R16G16B16A16_Float ? ImagePixelFormatEnum.kRGBA_Srgb : ImagePixelFormatEnum.kRGBA;
      _inputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);
      _outputFormat = new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Bt709);
      Output = dstTexture;
    }

    /// <summary>
    /// Parameters has no fields to fill, so it is reset to default. The filter settings live only
    /// in FilterValues.
    /// </summary>
    public void UpdateParameters(VideoShowGridFilter filter)
    {
      Parameters.Value = default;
      FilterValues = filter;
    }

  }
}
