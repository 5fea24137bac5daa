/*
 * Builds a single-pass Direct3D 11 stage that turns a one-channel gray frame into a four-channel
 * color frame by drawing a full-screen quad. The constructor maps the gray pixel format to an R8
 * or R16 UNorm input texture, checks that the device can sample it, and prepares the vertex
 * system, a linear clamp sampler and a constant buffer holding a per-format normalization scale.
 * SetInputOutput then binds the source shader view and destination render target, and it picks the
 * reported output format from the destination texture's format. The base class reads all of these
 * through the overridden properties. The static ConvertInfo advertises the accepted formats, color
 * spaces and range, and how to construct the stage.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

using TelnoRen.Utilities.Ref;

using System.Runtime.InteropServices;

using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// Converts single-channel grayscale formats (Gray8, Gray12, Gray14, Gray16)
/// to grayscale BGRA using ffmpeg-style formulas.
/// 
/// Gray8:  v = g
/// Gray12: v = g >> 4
/// Gray14: v = (g << 2) | (g >> 12)
/// Gray16: v = g
/// 
/// Output: BGRA with B=G=R=v (normalized), A=255.
/// </summary>
public sealed class ConvertGray : EffectSinglePassDxShader, IConvert
{
    /// <summary>
    /// One embedded HLSL resource supplies both the vertex and pixel shader entry points passed to
    /// the base constructor.
    /// </summary>
    private const string ResourceName = "DirectX.Convert.ConvertGray.hlsl";

    /// <summary>
    /// Contains ScaleParams schema struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    private struct ScaleParams : IEquatable<ScaleParams>
    {
        public float BitDepthScale;
        private readonly float _pad1;
        private readonly float _pad2;
        private readonly float _pad3;

        /// <inheritdoc />
        public bool Equals(ScaleParams other)
        {
            // Equality and hashing use only BitDepthScale, since the padding fields are never
            // written and carry no meaning.
            return BitDepthScale.Equals(other.BitDepthScale);
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            return obj is ScaleParams other && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return BitDepthScale.GetHashCode();
        }
    }

    /// <summary>
    /// Only Full range is listed, so CanConvert still accepts a Limited gray frame by pixel format,
    /// but CreateVideoFormats never offers one.
    /// </summary>
    public static readonly ConvertInfo ConvertInfo = new(
        pixelFormats:
        [
            ImagePixelFormatEnum.Gray8,
            ImagePixelFormatEnum.Gray12,
            ImagePixelFormatEnum.Gray14,
            ImagePixelFormatEnum.Gray16,
        ],
        colorSpaces:
        [
            ColorSpace.Smpte170m,
            ColorSpace.Bt709,
        ],
        colorRanges:
        [
            // Full range is required for correct grayscale → BGRA conversion.
            // In Limited range, gray 0 maps to ~16,16,16 (dark gray) not 0,0,0 (black).
            // If input is Limited range, the pipeline will use ConvertColorRange
            // to expand to Full range first, then apply ConvertGray.
            ColorRange.Full,
        ],
        createFunc: (device, mediaType, shaderCompiler) => new ConvertGray(device, mediaType, shaderCompiler));

    private readonly ImageMediaType _inputMediaType;
    /// <summary>
    /// Holds a BGRA Full/Smpte170m default until SetInputOutput replaces it based on the
    /// destination texture.
    /// </summary>
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.Bgra, ColorRange.Full, ColorSpace.Smpte170m);
    /// <summary>
    /// Stays null until SetInputOutput runs, so the stage cannot render before that call.
    /// </summary>
    private RenderTargetView[] _renderTargets;

    // Reusable components
    private readonly VertexSystemFullScreenPosUv _vertexSystem;
    private readonly ShaderConstantBuffer<ScaleParams> _scaleBuffer;
    private bool _isDisposed;

    /// <summary>
    /// Also null until SetInputOutput stores the source texture's shader view here.
    /// </summary>
    private ShaderResourceView[] _pixelShaderResources;

    /// <summary>
    /// Initializes a new instance of the ConvertGray.
    /// </summary>
    /// <param name="device">Direct3D device reference.</param>
    /// <param name="inputMediaType">Input media type specification.</param>
    /// <param name="shaderCompiler">Shader compiler service.</param>
    /// <exception cref="ArgumentNullException">inputMediaType is null.</exception>
    public ConvertGray(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler)
        : base(
            device,
            shaderCompiler,
            new ShaderSourceEmbeddedResource(ResourceName, "PS"),
            new ShaderSourceEmbeddedResource(ResourceName, "VS"),
            null,
            vsProfile: "vs_5_0",
            psProfile: "ps_5_0",
            csProfile: "cs_5_0")
    {
        ArgumentNullException.ThrowIfNull(inputMediaType);

        _inputMediaType = inputMediaType;

        SamplerStateDescription samplerDesc = new()
        {
            Filter = Filter.MinMagMipLinear,
            AddressU = TextureAddressMode.Clamp,
            AddressV = TextureAddressMode.Clamp,
            AddressW = TextureAddressMode.Clamp,
            BorderColor = Color.Red,
            ComparisonFunction = Comparison.Never,
            MinimumLod = 0,
            MaximumLod = float.MaxValue,
        };

        // Determine texture format based on pixel format.
        ImageFormat imageFormat = inputMediaType.ImageFormat;
        // Throws ArgumentOutOfRangeException for a non-gray format before any GPU object is
        // created.
        Format textureFormat = GetTextureFormat(imageFormat.PixelFormat);

        // Fails early if the device cannot create and sample a 2D texture in the chosen format.
        device.Value.AssertSupportsFormat(
            textureFormat,
            FormatSupport.Texture2D,
            FormatSupport.ShaderSample);

        // The input texture keeps the same single-channel format. For example, Gray12 samples come
        // in as R16_UNorm.
        Format outputFormat = textureFormat;

        Texture2DDescription inputTextureConfig = CreateDescription(
            outputFormat,
            inputMediaType.Size.Width,
            inputMediaType.Size.Height);

        // Declares exactly one input texture of the media size, bound as a shader resource.
        InputTextureConfig = [inputTextureConfig];

        // Create vertex system
        _vertexSystem = new VertexSystemFullScreenPosUv(
            device.Value,
            VertexShaderBytes,
            new SizeF(inputMediaType.Size.Width, inputMediaType.Size.Height),
            inputMediaType.IsFlipped);

        // Create sampler state
        SamplerState = new SamplerState(device.Value, samplerDesc);

        // Create scale buffer
        float bitDepthScale = inputMediaType.ImageFormat.PixelFormat.GetBitDepthNormalizationScale();
        // The scale depends only on the input pixel format and is fixed for this instance's
        // lifetime.
        _scaleBuffer = new ShaderConstantBuffer<ScaleParams>(
            device.Value,
            new ScaleParams
            {
                BitDepthScale = bitDepthScale,
            });
    }

    /// <inheritdoc />
    public override ImageFormat InputFormat => _inputMediaType.ImageFormat;

    /// <inheritdoc />
    public override ImageFormat OutputFormat => _outputFormat;

    /// <inheritdoc />
    public Texture2DDescription[] InputTextureConfig { get; }
    /// <summary>
    /// This stage takes no raw buffer or extra views, so these three members return null.
    /// </summary>
    public (ShaderResourceViewDescription, int)[] InputResourceViewConfig => null;
    public InputResourceDescriptor[] InputResourceConfig => null;
    public InputResourceViewConfig[] InputResourceViewConfigs => null;

    /// <inheritdoc />
    public override IShaderBuffer[] PixelShaderConstantBuffers => [_scaleBuffer];

    /// <inheritdoc />
    public override SamplerState SamplerState { get; protected set; }

    /// <inheritdoc />
    public override IShaderBuffer[] VertexShaderConstantBuffers => null;

    /// <inheritdoc />
    public override ShaderResourceView[] PixelShaderResources => _pixelShaderResources;

    /// <inheritdoc />
    public Size GetOutputSize(Size inputSize)
    {
        // No resizing happens: a 1920x1080 input yields a 1920x1080 output.
        return inputSize;
    }

    /// <inheritdoc />
    public override RenderTargetView[] RenderTargets => _renderTargets;

    /// <inheritdoc />
    public override ShaderResourceView[] VertexShaderResources => null;

    /// <inheritdoc />
    public override IVertexSystem VertexSystem => _vertexSystem;

    /// <summary>
    /// Must be called before rendering, and again whenever the source or destination texture
    /// changes.
    /// </summary>
    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(srcTexture);
        ArgumentNullException.ThrowIfNull(dstTexture);

        // A half-float RGBA destination is reported as RgbaHalf, and every other destination
        // format, such as an 8-bit BGRA texture, is reported as Bgra.
        ImagePixelFormatEnum outputImageFormat = dstTexture.Texture.Description.Format switch
        {
            Format.R16G16B16A16_Float => ImagePixelFormatEnum.RgbaHalf,
            _ => ImagePixelFormatEnum.Bgra,
        };

        _outputFormat = new ImageFormat(outputImageFormat, ColorRange.Full, ColorSpace.Smpte170m);
        _pixelShaderResources = [srcTexture.ShaderResource];

        _renderTargets = [dstTexture.RenderTarget];

        // Publishes the destination so the next stage can use it as its input.
        Output = dstTexture;
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        // A repeated Dispose call returns here without touching already released objects.
        if (_isDisposed)
        {
            return;
        }

        // The finally block makes sure base resources are released and the flag is set even if one
        // of these disposals throws.
        try
        {
            _vertexSystem?.Dispose();
            SamplerState?.Dispose();
            _scaleBuffer.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Gray8, Y800 and Y8 map to 8-bit UNorm, while Gray12, Gray14, Gray16 and both packed gray
    /// formats map to 16-bit UNorm. Any other value throws.
    /// </summary>
    private static Format GetTextureFormat(ImagePixelFormatEnum pixelFormat)
    {
        return pixelFormat switch
        {
            ImagePixelFormatEnum.Gray8 => Format.R8_UNorm,
            ImagePixelFormatEnum.Gray16 => Format.R16_UNorm,
            ImagePixelFormatEnum.Gray12 or ImagePixelFormatEnum.Gray14 or ImagePixelFormatEnum.Gray10Packed or ImagePixelFormatEnum.Gray12Packed => Format.R16_UNorm,
            ImagePixelFormatEnum.Y800 => Format.R8_UNorm,
            ImagePixelFormatEnum.Y8 => Format.R8_UNorm,
            _ => throw new ArgumentOutOfRangeException(nameof(pixelFormat), "Unsupported grayscale format"),
        };
    }

    /// <summary>
    /// Produces a single-mip, non-multisampled, GPU-only texture description. The Shared flag
    /// allows the texture to be opened through a shared handle on another device.
    /// </summary>
    private static Texture2DDescription CreateDescription(
        Format format,
        int width,
        int height,
        BindFlags bindFlags = BindFlags.ShaderResource)
    {
        return new Texture2DDescription
        {
            BindFlags = bindFlags,
            Format = format,
            Width = width,
            Height = height,
            MipLevels = 1,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            OptionFlags = ResourceOptionFlags.Shared,
            CpuAccessFlags = CpuAccessFlags.None,
            ArraySize = 1,
        };
    }
}
