/*
 * Converts a raw Bayer mosaic into an RGBA image in one full-screen shader pass, using the vertex
 * and pixel entry points of one embedded HLSL resource. The constructor picks an 8-bit or 16-bit
 * single-channel texture for the raw input from the Bayer bit depth and describes it as the only
 * input texture. It also fills one constant buffer, used by both shader stages, with the size,
 * reciprocal size, first-red offset and bit-depth scale. SetInputOutput sets the output format,
 * vertex system, source view and render target, and the base pass reads these through the
 * overridden properties.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using SharpDX;
using SharpDX.Direct3D11;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using TelnoRen.Utilities.Ref;
using Format = SharpDX.DXGI.Format;
using SampleDescription = SharpDX.DXGI.SampleDescription;
using Vector2 = SharpDX.Vector2;

namespace MelraLin.Video.Filtering.DirectX.Convert;

public sealed class ConvertBayerDemosaicMHC :
    EffectSinglePassDxShader,
    IConvert
{
    private const string ResourceName = "DirectX.Convert.ConvertBayerDemosaicMHC.hlsl";

    private readonly ImageMediaType _inputMediaType;
    private readonly ShaderConstantBuffer<SourceInfo> _sourceInfo;

    private RenderTargetView[] _renderTargets;
    private VertexSystemFullScreenPosUv _vertexSystem;
    private ShaderResourceView[] _pixelShaderResources;

    private bool _isDisposed;
    /// <summary>
    /// This default holds until SetInputOutput derives the format from the destination texture.
    /// </summary>
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.RGBA_U8, ColorRange.Full, ColorSpace.Srgb);

    /// <summary>
    /// Linear filtering with mirror addressing, so taps past an image edge read reflected texels
    /// inside the image instead of a border colour.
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

    public ConvertBayerDemosaicMHC(
        Ref<Device> device,
        ImageMediaType inputMediaType,
        IShaderCompiler shaderCompiler) :
        base(
            device,
            shaderCompiler,
            pixelShaderSource: new ShaderSourceEmbeddedResource(ResourceName, "PS"),
            vertexShaderSource: new ShaderSourceEmbeddedResource(ResourceName, "VS"),
            computeShaderSource: null)
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);
        _inputMediaType = inputMediaType;

        // For example, a 12-bit Bayer format gives true and is stored as R16_UNorm, while an 8-bit
        // format stays R8_UNorm.
        var is16Bit = inputMediaType.ImageFormat.PixelFormat.GetBayerBitsPerPixel() > 8;
        var bayerFormat = is16Bit ? Format.R16_UNorm : Format.R8_UNorm;

        // The device is checked for 2D textures and shader sampling in the chosen format before
        // the input texture is described.
        device.Value.AssertSupportsFormat(bayerFormat,
            FormatSupport.Texture2D, FormatSupport.ShaderSample
        );

        var decodedRawDescription = CreateDescription(bayerFormat, inputMediaType.Size.Width,
            inputMediaType.Size.Height
        );
        InputTextureConfig =
        [
            decodedRawDescription,
        ];

        var imagePixelFormatEnum = inputMediaType.ImageFormat.PixelFormat;
        // The first-red position comes from the Bayer pattern in the pixel format and is passed to
        // the shader as a Vector2.
        var firstRed = BayerPatternHelper.CalculateFirstRed(imagePixelFormatEnum);

        var clStepFirstRed = new Vector2(firstRed.X, firstRed.Y);
        var clStepBitDepthScale = imagePixelFormatEnum.GetBitDepthNormalizationScale();

        // SizeInv is precomputed for the shader. For example, a width of 1920 gives 1/1920 ≈
        // 0.000521, the width of one texel in UV units.
        var sourceInfo = new SourceInfo
        {
            Size = new Vector2(decodedRawDescription.Width, decodedRawDescription.Height),
            SizeInv = new Vector2(1.0f / decodedRawDescription.Width,
                1.0f / decodedRawDescription.Height
            ),
            FirstRed = clStepFirstRed,
            BitDepthScale = clStepBitDepthScale,
        };

        _sourceInfo = new ShaderConstantBuffer<SourceInfo>(device.Value, sourceInfo);

        // The same array instance is bound to both the vertex and pixel stages, so both see one
        // buffer.
        IShaderBuffer[] constantBuffer =
        [
            _sourceInfo,
        ];

        VertexShaderConstantBuffers = constantBuffer;
        PixelShaderConstantBuffers = constantBuffer;
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);
    }

    /// <summary>
    /// Demosaicing fills in colours per pixel and keeps the resolution, so the output size equals
    /// the input size.
    /// </summary>
    public Size GetOutputSize(Size inputSize)
    {
        return inputSize;
    }

    public override ImageFormat InputFormat => _inputMediaType.ImageFormat;
    public override ImageFormat OutputFormat => _outputFormat;

    public Texture2DDescription[] InputTextureConfig { get; }

    public (ShaderResourceViewDescription, int)[]? InputResourceViewConfig =>
        null;

    public InputResourceDescriptor[]? InputResourceConfig => null;

    public InputResourceViewConfig[]? InputResourceViewConfigs => null;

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

        // R16G16B16A16 shader resource -> RGBA_U16 (simple DXGI mapping)
        // R8G8B8A8 shader resource -> RGBA_U8 (simple DXGI mapping)
        var pixelFormat = dstTexture.Texture.Description.Format == Format.R16G16B16A16_Float
            ? ImagePixelFormatEnum.RGBA_U16
            : ImagePixelFormatEnum.RGBA_U8;

        _outputFormat = new ImageFormat(
            pixelFormat,
            ColorRange.Full,
            ColorSpace.Srgb
        );

        // The size is read from the source texture. The constant buffer keeps the size it was
        // given at construction.
        var outputSize = new Size(srcTexture.Texture.Description.Width,
            srcTexture.Texture.Description.Height
        );

        // Recreate vertex system only if size changed
        if (_vertexSystem == null || _vertexSystem.Size != outputSize)
        {
            // The old vertex system is disposed before it is replaced, so its GPU buffers are
            // released.
            _vertexSystem?.Dispose();

            _vertexSystem = new VertexSystemFullScreenPosUv(
                Device.Value,
                VertexShaderBytes,
                outputSize
            );
        }

        _pixelShaderResources =
        [
            srcTexture.ShaderResource,
        ];
        _renderTargets =
        [
            dstTexture.RenderTarget,
        ];

        // Publishes the destination texture as this effect's output.
        Output = dstTexture;
    }

    public override void Dispose()
    {
        // Repeated calls return at once, so resources are released only once.
        if (_isDisposed) return;

        // The finally block runs the base disposal and sets the flag even if releasing one of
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
    /// Single mip, single sample, default usage, with no CPU access and the Shared option flag.
    /// Bind flags default to shader-resource only.
    /// </summary>
    private static Texture2DDescription CreateDescription(
        Format format,
        int width,
        int height,
        BindFlags bindFlags = BindFlags.ShaderResource)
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

    /// <summary>
    /// The fields take 32 bytes (three Vector2 values plus two floats), and Size forces 64. Either
    /// size is a multiple of 16 bytes, as D3D11 constant buffers require.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential,
        Size = 64
    )]
    public struct SourceInfo : IEquatable<SourceInfo>
    {
        public Vector2 Size;
        public Vector2 SizeInv;
        public Vector2 FirstRed;
        public float BitDepthScale;
        public float _Pad;

        /// <summary>
        /// Equality and hashing leave out the padding field.
        /// </summary>
        public bool Equals(SourceInfo other)
        {
            return Size.Equals(other.Size) && SizeInv.Equals(other.SizeInv) &&
                   FirstRed.Equals(other.FirstRed) && BitDepthScale.Equals(other.BitDepthScale);
        }

        public override bool Equals(object? obj)
        {
            return obj is SourceInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Size, SizeInv, FirstRed, BitDepthScale);
        }
    }
}
