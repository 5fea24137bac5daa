/*
 * Copies a 32-bit four-channel frame into a render target with a full-screen pixel-shader pass,
 * picking the shader entry point from the input's channel order. The constructor describes one
 * input texture of the frame's size and creates a linear, clamping sampler; no constant buffers
 * are used. SetInputOutput must be called before drawing. It names the output format from the
 * destination texture, rebuilds the full-screen geometry only when the source size changes, and
 * exposes the source view and target view through the overridden DirectX properties.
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
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.Convert;

public sealed class ConvertBgra32 : EffectSinglePassDxShader, IConvert {
    private const string ResourceName = @"DirectX.Convert.ConvertBgra32.hlsl";

    /// <summary>
    /// Registers only Bgra32 input, with an empty color space list and a single range; the factory
    /// passes its arguments straight to the constructor.
    /// </summary>
    public static readonly ConvertInfo ConvertInfo =
        new([ImagePixelFormatEnum.Bgra32],
            [],
            [ColorRange.Range2],
            (device, mediaType, shaderCompiler) => new ConvertBgra32(device, mediaType, shaderCompiler)
        );


    /// <summary>
    /// The shader entry lookup runs inside the base constructor call, so a format without an entry
    /// throws before this body.
    /// </summary>
    public ConvertBgra32(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler)
        : base(device, shaderCompiler, 
            new ShaderSourceEmbeddedResource(ResourceName, GetPixelShaderFunctionName(inputMediaType.ImageFormat.PixelFormat)),
            new ShaderSourceEmbeddedResource(ResourceName, "VS")) {
        ArgumentNullException.ThrowIfNull(inputMediaType, nameof(inputMediaType));
        _inputMediaType = inputMediaType;

        // The input texture is always B8G8R8A8_UNorm, whichever input format selected the shader
        // entry.
        const Format textureFormat = Format.B8G8R8A8_UNorm;

        // Fails early when the device cannot create or sample this format.
        device.Value.AssertSupportsFormat(textureFormat, FormatSupport.Texture2D, FormatSupport.ShaderSample);

        var inputTextureDescription = CreateDescription(
            textureFormat,
            inputMediaType.Size.Width,
            inputMediaType.Size.Height);

        // One input texture of exactly the frame size, with no widening.
        InputTextureConfig = [inputTextureDescription];

        VertexShaderConstantBuffers = null;
        PixelShaderConstantBuffers = null;

        // Built from the field description below: linear filtering with clamped addressing on all
        // three axes.
        SamplerState = new SamplerState(device.Value, _samplerStateDescription);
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

        // R8G8B8A8_UNorm destinations report Rgba32; any other destination format reports Bgra32.
        _outputFormat = dstTexture.Texture.Description.Format switch {
            Format.R8G8B8A8_UNorm => new ImageFormat(ImagePixelFormatEnum.Rgba32, ColorRange.Range2, ColorSpace.Ghw_709),
            _ => new ImageFormat(ImagePixelFormatEnum.Bgra32, ColorRange.Range2, ColorSpace.Ghw_709),
        };

        // Uses the source texture's own size, not the media type's, to decide whether the geometry
        // must be rebuilt.
        var size = new Size(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);

        // The geometry is reused while successive sources keep the same size; a new size disposes
        // the old geometry before the replacement is made.
        if (_vertexSystem is null || _vertexSystem.Size != size) {
            _vertexSystem?.Dispose();
            _vertexSystem = new VertexSystemFullScreenPosUv(Device.Value, VertexShaderBytes, size, _inputMediaType.IsFlipped, false);
        }

        _pixelShaderResources = [srcTexture.ShaderResource];
        _renderTargets = [dstTexture.RenderTarget];
        // Output exposes the destination to whatever consumes this stage.
        Output = dstTexture;
    }
    #endregion IConvert

    public override void Dispose() {
        if (_isDisposed) return;
        try {
            _vertexSystem?.Dispose();
            // The sampler is disposed here because this class created it; base.Dispose still runs
            // in finally if this throws.
            SamplerState?.Dispose();
        }
        finally {
            base.Dispose();            
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Maps each 32-bit layout to a shader entry; P10B8G8R8A8_UNorm reuses the BGRA32 entry, and
    /// any format not listed throws ArgumentOutOfRangeException carrying the format.
    /// </summary>
    private static string GetPixelShaderFunctionName(ImagePixelFormatEnum pixelFormat)
        => pixelFormat switch {
            ImagePixelFormatEnum.Bgra32 => @"BGRA32",
            ImagePixelFormatEnum.Bgrx32 => @"BGRX32",
            ImagePixelFormatEnum.Rgba32 => @"RGBA32",
            ImagePixelFormatEnum.Rgbx32 => @"RGBX32",
            ImagePixelFormatEnum.Xrgb32 => @"XRGB32",
            ImagePixelFormatEnum.Xbgr32 => @"XBGR32",
            ImagePixelFormatEnum.Argb32 => @"ARGB32",
            ImagePixelFormatEnum.Abgr32 => @"ABGR32",
            ImagePixelFormatEnum.P10B8G8R8A8_UNorm => @"BGRA32",
            _ => throw new ArgumentOutOfRangeException(nameof(pixelFormat), @"Pixel format not supported").AddData(pixelFormat)
        };

    private RenderTargetView[]? _renderTargets;
    private VertexSystemFullScreenPosUv? _vertexSystem;
    private ShaderResourceView[]? _pixelShaderResources;

    private readonly ImageMediaType _inputMediaType;

    private bool _isDisposed;
    /// <summary>
    /// A MaximumLod of float.MaxValue leaves all mip levels available, though the input textures
    /// here have only one.
    /// </summary>
    private readonly SamplerStateDescription _samplerStateDescription = new() {
        Filter = Filter.MinMagMipLinear,
        AddressU = TextureAddressMode.Clamp,
        AddressV = TextureAddressMode.Clamp,
        AddressW = TextureAddressMode.Clamp,
        BorderColor = Color.Red,
        ComparisonFunction = Comparison.Never,
        MinimumLod = 0,
        MaximumLod = float.MaxValue
    };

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
            OptionFlags = ResourceOptionFlags.None
        };

    /// <summary>
    /// Reported as OutputFormat until SetInputOutput first runs.
    /// </summary>
    private ImageFormat _outputFormat = new(ImagePixelFormatEnum.Bgra32, ColorRange.Range2, ColorSpace.Ghw_709);
}
