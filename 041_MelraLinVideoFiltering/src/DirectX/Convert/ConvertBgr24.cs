/*
 * Converts a packed 24-bit RGB or BGR frame into a 32-bit four-channel render target with a single
 * full-screen pixel-shader pass. Each row of 3-byte pixels arrives in an R8 texture three times as
 * wide. The shader entry is chosen by the input pixel format, receives the frame size in a
 * constant buffer, and reads texels with point sampling. SetInputOutput must run before rendering:
 * it derives the output format from the destination texture, rebuilds the full-screen geometry
 * when the frame size changes, and binds source and target for the base class to draw.
 */
using System;
using System.Runtime.InteropServices;

using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

using TelnoRen.Utilities.Ref;
using Vector2 = SharpDX.Vector2;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.Convert;

public sealed partial class ConvertBgr24 : EffectSinglePassDxShader, IConvert {
    private const string ResourceName = @"DirectX.Convert.ConvertBgr24.hlsl";

    /// <summary>
    /// Advertises Bgr24 and Rgb24 input with one color space and one range; the factory passes its
    /// arguments straight to the constructor.
    /// </summary>
    public static readonly ConvertInfo ConvertInfo = new(
        [ImagePixelFormatEnum.Bgr24, ImagePixelFormatEnum.Rgb24],
        [ColorSpace.Ghw_709],
        [ColorRange.Range2],
        (device, mediaType, shaderCompiler) => new ConvertBgr24(device, mediaType, shaderCompiler));


    /// <summary>
    /// The pixel shader entry is looked up from the input format while the base is being built, so
    /// an unsupported format throws before this body runs.
    /// </summary>
    public ConvertBgr24(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler)
        : base(device, shaderCompiler,
            new ShaderSourceEmbeddedResource(ResourceName, GetPixelShaderFunctionName(inputMediaType.ImageFormat.PixelFormat)),
            new ShaderSourceEmbeddedResource(ResourceName, "VS")) {
        ArgumentNullException.ThrowIfNull(inputMediaType, nameof(inputMediaType));
        _inputMediaType = inputMediaType;
        // Default until SetInputOutput replaces it based on the destination texture's format.
        _outputFormat = new ImageFormat(ImagePixelFormatEnum.Bgra32, ColorRange.Range2, ColorSpace.Ghw_709);

        // The packed 24-bit rows are uploaded byte by byte into a single-channel texture three
        // times as wide; the shader reassembles each pixel from three texels.
        const Format textureFormat = Format.R8_UNorm;
        // Fails early when the device cannot create or sample R8 textures.
        device.Value.AssertSupportsFormat(textureFormat, FormatSupport.Texture2D, FormatSupport.ShaderSample);

        // Example: a 1920x1080 frame needs a 5760x1080 R8 texture.
        InputTextureConfig = [CreateDescription(textureFormat, inputMediaType.Size.Width * 3, inputMediaType.Size.Height)];

        // Holds the frame size in pixels, not in texels of the wider texture.
        _sourceInfo = new ShaderConstantBuffer<SourceInfo>(device.Value,
            new SourceInfo { Size = new Vector2(inputMediaType.Size.Width, inputMediaType.Size.Height) });
        PixelShaderConstantBuffers = [_sourceInfo];
        VertexShaderConstantBuffers = null;

        // Texels are fetched one by one, so the sampler must not blend neighbouring bytes.
        SamplerState = new SamplerState(device.Value, new SamplerStateDescription {
            Filter = Filter.MinMagMipPoint,
            AddressU = TextureAddressMode.Clamp,
            AddressV = TextureAddressMode.Clamp,
            AddressW = TextureAddressMode.Clamp,
        });
    }

    public Size GetOutputSize(Size inputSize) => inputSize;

    #region DirectX Interface
    public override ImageFormat InputFormat => _inputMediaType.ImageFormat;

    public override ImageFormat OutputFormat => _outputFormat;

    public Texture2DDescription[] InputTextureConfig { get; }

    public (ShaderResourceViewDescription, int)[]? InputResourceViewConfig => null;

    public InputResourceDescriptor[]? InputResourceConfig => null;

    public InputResourceViewConfig[]? InputResourceViewConfigs => null;

    public override IShaderBuffer[]? PixelShaderConstantBuffers { get; }

    public override ShaderResourceView[]? PixelShaderResources => _pixelShaderResources;

    public override RenderTargetView[]? RenderTargets => _renderTargets;

    public override SamplerState? SamplerState { get; protected set; }

    public override IShaderBuffer[]? VertexShaderConstantBuffers { get; }

    public override ShaderResourceView[]? VertexShaderResources => null;

    public override IVertexSystem? VertexSystem => _vertexSystem;
    #endregion DirectX Interface

    #region IConvert
    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture) {
        ArgumentNullException.ThrowIfNull(srcTexture, nameof(srcTexture));
        ArgumentNullException.ThrowIfNull(dstTexture, nameof(dstTexture));

        // Only an R8G8B8A8_UNorm destination is reported as Rgba32; every other format, including
        // unexpected ones, is reported as Bgra32.
        _outputFormat = dstTexture.Texture.Description.Format switch {
            Format.R8G8B8A8_UNorm => new ImageFormat(ImagePixelFormatEnum.Rgba32, ColorRange.Range2, ColorSpace.Ghw_709),
            _ => new ImageFormat(ImagePixelFormatEnum.Bgra32, ColorRange.Range2, ColorSpace.Ghw_709),
        };

        // Recovers the pixel width from the texel width, so 5760 texels give 1920 pixels; integer
        // division drops any remainder when the width is not a multiple of 3.
        var size = new Size(srcTexture.Texture.Description.Width / 3, srcTexture.Texture.Description.Height);

        // Geometry is rebuilt only when the size changes, so binding new textures of the same size
        // every frame reuses it; the flip flag comes from the input media type.
        if (_vertexSystem is null || _vertexSystem.Size != size) {
            _vertexSystem?.Dispose();
            _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size, _inputMediaType.IsFlipped, false);
        }

        // New single-element arrays on each call, exposed through PixelShaderResources and
        // RenderTargets.
        _pixelShaderResources = [srcTexture.ShaderResource];
        _renderTargets = [dstTexture.RenderTarget];
        Output = dstTexture;
    }
    #endregion IConvert

    public override void Dispose() {
        if (_isDisposed) return;
        // The try/finally makes base.Dispose run and the flag get set even when disposing a member
        // throws; a second call returns early.
        try {
            _vertexSystem?.Dispose();
            _sourceInfo.Dispose();
        }
        finally {
            base.Dispose();            
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Only Rgb24 and Bgr24 have entries; any other format throws ArgumentOutOfRangeException with
    /// the format attached.
    /// </summary>
    private static string GetPixelShaderFunctionName(ImagePixelFormatEnum pixelFormat)
        => pixelFormat switch {
            ImagePixelFormatEnum.Rgb24 => @"PS_RGB",
            ImagePixelFormatEnum.Bgr24 => @"PS_BGR",
            _ => throw new ArgumentOutOfRangeException(nameof(pixelFormat), @"Pixel format not supported").AddData(pixelFormat)
        };

    /// <summary>
    /// Single-mip, non-multisampled texture for GPU-only use; the Shared option flag lets Direct3D
    /// share the resource with other devices.
    /// </summary>
    private static Texture2DDescription CreateDescription(Format format, int width, int height,
        BindFlags bindFlags = BindFlags.ShaderResource) => new() {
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

    private RenderTargetView[]? _renderTargets;
    private VertexSystemFullScreenPosUv? _vertexSystem;
    private ShaderResourceView[]? _pixelShaderResources;

    /// <summary>
    /// Direct3D constant buffers are sized in 16-byte units; the two Vector2 fields fill exactly
    /// one, with Unused as padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 16)]
    public record struct SourceInfo {
        public Vector2 Size;
        public Vector2 Unused;
    }

    private readonly ImageMediaType _inputMediaType;

    private readonly ShaderConstantBuffer<SourceInfo> _sourceInfo;
    private bool _isDisposed;
    private ImageFormat _outputFormat;

}
