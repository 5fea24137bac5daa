/*
 * Converts a Bayer-mosaic image into a 16-bit multi-channel image using one full-screen pixel
 * shader pass. The constructor chooses an 8- or 16-bit single-channel input texture from the Bayer
 * bit depth and checks device support for it. It then fills one constant buffer that both shader
 * stages read, holding the size, reciprocal size, first-red offset and normalization scale.
 * SetInputOutput must run before each render. It binds the source and destination textures,
 * rebuilds the full-screen geometry when the source size changes, and picks the output format from
 * the destination texture. Dispose releases the geometry, sampler and constant buffer before the
 * base resources.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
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

/// <summary>
/// Bayer demosaic using VNG-like gradient fusion.
/// </summary>
public sealed class ConvertBayerDemosaicVNG : EffectSinglePassDxShader,
    IConvert
{
    /// <summary>
    /// One embedded shader file supplies both entry points, PS for the pixel stage and VS for the
    /// vertex stage.
    /// </summary>
    private const string ResourceName = "DirectX.Convert.ConvertBayerDemosaicVNG.hlsl";

    /// <summary>Constant buffer payload, padded to 64 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public struct SourceInfo : IEquatable<SourceInfo>
    {
        public Vector2 Size;     // (width, height)
        public Vector2 SizeInv;  // (1/width, 1/height)
        public Vector2 FirstRed; // (0|1) from BayerPatternHelper
        public float BitDepthScale; // normalization scale for upconvert source

        /// <summary>
        /// Padding only: it is left out of Equals and GetHashCode, so two payloads that differ only
        /// here compare equal.
        /// </summary>
        public float _Pad;
        
        public bool Equals(SourceInfo other) => Size.Equals(other.Size)
                                                && SizeInv.Equals(other.SizeInv)
                                                && FirstRed.Equals(other.FirstRed)
                                                && BitDepthScale.Equals(other.BitDepthScale);

        public override bool Equals(object? obj) => obj is SourceInfo other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Size, SizeInv, FirstRed, BitDepthScale);
    }
    
    private readonly ImageMediaType _inputMediaType;
    private readonly ShaderConstantBuffer<SourceInfo> _sourceInfo;

    private RenderTargetView[] _renderTargets;
    private VertexSystemFullScreenPosUv _vertexSystem;
    private ShaderResourceView[] _pixelShaderResources;

    /// <summary>
    /// Linear filtering with mirror addressing: a sample just past an edge reflects back inside, so
    /// u = 1.1 reads like u = 0.9. Taps near the border therefore stay inside the image.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new()
    {
        Filter = Filter.MinMagMipLinear,
        AddressU = TextureAddressMode.Mirror,
        AddressV = TextureAddressMode.Mirror,
        AddressW = TextureAddressMode.Mirror,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0,
        MaximumLod = float.MaxValue,
    };

    private bool _isDisposed;
    
    /// <summary>
    /// Default used until SetInputOutput sees a destination texture and replaces it.
    /// </summary>
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.UI16M, ColorRange.Full, ImagePixelFormatEnum.UI16M.GuessColorSpace());

    public ConvertBayerDemosaicVNG(
        Ref<Device> device,
        ImageMediaType inputMediaType,
        IShaderCompiler shaderCompiler) 
        : base(
            device, 
            shaderCompiler, 
            new ShaderSourceEmbeddedResource(ResourceName, "PS"),
            new ShaderSourceEmbeddedResource(ResourceName, "VS"),
            null, "vs_5_0", "ps_5_0", "cs_5_0")
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);
        _inputMediaType = inputMediaType;

        // A 10- or 12-bit Bayer format needs 16-bit texels, so it gets R16_UNorm. An 8-bit format
        // fits R8_UNorm. Support is checked before any texture description is built.
        var isHighBitDepth = _inputMediaType.ImageFormat.PixelFormat.GetBayerBitsPerPixel() > 8;
        DeviceExtensions.AssertSupportsFormat(device.Value, isHighBitDepth ? Format.R16_UNorm : Format.R8_UNorm, FormatSupport.Texture2D, FormatSupport.ShaderSample);
        
        Format textureFormat = isHighBitDepth ? Format.R16_UNorm : Format.R8_UNorm;
        // The input is described as a single-mip, shader-readable texture at the media type's
        // size, not at the size of whatever is bound later.
        var inputSurfaceTexture = CreateDescription(textureFormat, inputMediaType.Size.Width, inputMediaType.Size.Height);
        InputTextureConfig = [inputSurfaceTexture];
        
        var firstRed = BayerPatternHelper.CalculateFirstRed(inputMediaType.ImageFormat.PixelFormat);
        var firstRedFactor = new SharpDX.Vector2(firstRed.X, firstRed.Y);

        // These values are fixed at construction. Changing the source size in SetInputOutput does
        // not update them.
        float bitDepthScale = _inputMediaType.ImageFormat.PixelFormat.GetBitDepthNormalizationScale();
        var sourceInfo = new SourceInfo {
            Size = new SharpDX.Vector2(inputSurfaceTexture.Width, inputSurfaceTexture.Height),
            SizeInv = new SharpDX.Vector2(1f / inputSurfaceTexture.Width, 1f / inputSurfaceTexture.Height),
            FirstRed = firstRedFactor,
            BitDepthScale = bitDepthScale,
        };
        _sourceInfo = new ShaderConstantBuffer<SourceInfo>(device.Value, sourceInfo);
            
        // The same array goes to both stages, so the vertex and pixel shaders see the same buffer
        // in the same slot.
        IShaderBuffer[] constantBuffers = [
            _sourceInfo
        ];
        VertexShaderConstantBuffers = constantBuffers;
        PixelShaderConstantBuffers = constantBuffers;
        
        // Created here and owned by this instance; Dispose releases it.
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);
    }

    /// <inheritdoc/>
    public Size GetOutputSize(Size inputSize) => inputSize;

    /// <summary>
    /// Reports the Bayer format of the media type passed to the constructor.
    /// </summary>
    public override ImageFormat InputFormat => _inputMediaType.ImageFormat;

    public override ImageFormat OutputFormat => _outputFormat;
    public Texture2DDescription[] InputTextureConfig { get; }
    /// <summary>
    /// Null means the pass declares no extra resource or view configuration beyond
    /// InputTextureConfig.
    /// </summary>
    public (ShaderResourceViewDescription, int)[] InputResourceViewConfig { get; } = null;
    public InputResourceDescriptor[] InputResourceConfig { get; } = null;
    public InputResourceViewConfig[] InputResourceViewConfigs { get; } = null;

    public override IShaderBuffer[] PixelShaderConstantBuffers { get; }

    public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources;

    public override RenderTargetView[] RenderTargets => _renderTargets;

    public override SamplerState SamplerState { get; protected set; }

    public override IShaderBuffer[] VertexShaderConstantBuffers { get; }

    public override ShaderResourceView[] VertexShaderResources => null;

    public override IVertexSystem VertexSystem => _vertexSystem;

    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        // Only an R16G16B16A16_Float destination yields UI16MPLANAR; every other format yields
        // UI16M. OutputFormat therefore follows the most recently bound destination.
        var pixFmt = dstTexture.Texture.Description.Format == Format.R16G16B16A16_Float 
            ? ImagePixelFormatEnum.UI16MPLANAR 
            : ImagePixelFormatEnum.UI16M;
        _outputFormat = new ImageFormat(pixFmt, ColorRange.Full, pixFmt.GuessColorSpace());
        
        // Build vertex system per actual src size
        Size srcSize = new Size(
            (int)srcTexture.Texture.Description.Width, 
            (int)srcTexture.Texture.Description.Height);

        // Geometry is reused while the size is unchanged. For example, two 1920x1080 sources share
        // one vertex system, and a switch to 1280x720 disposes it and builds a new one.
        if (_vertexSystem == null || _vertexSystem.Size != srcSize)
        {
            _vertexSystem?.Dispose();
            _vertexSystem = new VertexSystemFullScreenPosUv(
                Device.Value,
                VertexShaderBytes, srcSize,
                false, false);
        }

        // Replaced on every call, so only the latest source and destination are bound for the next
        // render.
        _pixelShaderResources = [srcTexture.ShaderResource];
        _renderTargets = [dstTexture.RenderTarget];

        Output = dstTexture;
    }

    public override void Dispose()
    {
        // Repeated calls return here, so owned resources are not released twice.
        if (_isDisposed)
        {
            return;
        }

        // The finally block makes base.Dispose run and sets the flag even if releasing one of
        // these resources throws.
        try
        {
            _vertexSystem?.Dispose();
            SamplerState?.Dispose();
            _sourceInfo.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Builds a GPU-only texture description with one mip level, one array slice and no
    /// multisampling. It is marked Shared, and binding defaults to shader-resource only.
    /// </summary>
    private static Texture2DDescription CreateDescription(Format format, int width, int height, BindFlags bindFlags = BindFlags.ShaderResource)
    {
        return new Texture2DDescription
        {
            Width = width,
            Height = height,
            MipLevels = 1,
            ArraySize = 1,
            Format = format,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            BindFlags = bindFlags,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.Shared
        };
    }
}
