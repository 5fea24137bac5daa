/*
 * Converts a frame of packed 10- or 12-bit Bayer data, supplied as a raw GPU buffer, into a 16-bit
 * single-channel texture by running a compute shader through BayerUnpackGpu. The constructor fixes
 * everything from the input media type: the unpacked output format, and the size and view layout
 * of the dynamic buffer that the surrounding pipeline must allocate and fill. That buffer is
 * exposed through InputResourceConfig instead of any input texture. Callers then bind a view of
 * that buffer and an R16 destination with SetBufferInput and call Process, which builds a write
 * view over the destination for one dispatch. Width, height and pixel format always come from the
 * construction-time media type, not from the bound resources.
 */
using System;

using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;

using SharpDX.Direct3D11;
using SharpDX.DXGI;

using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// GPU compute shader converter from packed Bayer formats to 
/// 16-bit unpacked Bayer formats.
/// </summary>
public sealed class ConvertBayerUnpack : IConvert {
    private readonly Device _device;
    private readonly ImageMediaType _inputMediaType;
    /// <summary>
    /// Owns the compute shader wrapper; it is created in the constructor and released in Dispose.
    /// </summary>
    private readonly BayerUnpackGpu _gpuUnpacker;

    private IEffectTexture? _output;
    private IEffectTexture? _input;
    private bool _isDisposed;

    private readonly ImageFormat _outputFormat;
    private readonly InputBufferDescriptor _inputResourceDescriptor;

    public ConvertBayerUnpack(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler) {
        ArgumentNullException.ThrowIfNull(inputMediaType, nameof(inputMediaType));
        ArgumentNullException.ThrowIfNull(shaderCompiler, nameof(shaderCompiler));

        var pixelFormat = inputMediaType.ImageFormat.PixelFormat;

        // Any non-packed format is rejected before the shader wrapper is created, so a failed
        // construction leaves nothing to dispose.
        if (!pixelFormat.IsBayerPackedFormat()) {
            throw new ArgumentException($"ConvertBayerUnpack only supports packed Bayer formats, got: {inputMediaType.ImageFormat.PixelFormat}", nameof(inputMediaType));
        }

        _device = device.Value;
        _inputMediaType = inputMediaType;
        _gpuUnpacker = new BayerUnpackGpu(device, shaderCompiler);

        // Determine output format (16-bit unpacked Bayer)
        var unpackedFormat = inputMediaType.ImageFormat.PixelFormat.GetUnpackedBayerFormat();
        // The output keeps the Bayer pattern but stores each sample in 16 bits; its range and
        // color space are fixed here and do not follow the input's.
        _outputFormat = new ImageFormat(
            unpackedFormat,
            ColorRange.Range2, 
            ColorSpace.Ghw_709);

        // Create input buffer descriptor to tell converter what resource format we need
        var size = inputMediaType.Size;
        var width = size.Width;
        var height = size.Height;

        // Calculate buffer size for packed Bayer data
        // CFA10: 4 pixels → 5 bytes (ceil(width/4)*5 * height)
        // CFA12: 2 pixels → 3 bytes (ceil(width/2)*3 * height)
        const int alignment = 4;

        // Bytes for the whole frame, with each row padded to a full pack group by rounding the
        // width up to a multiple of 4 (10-bit) or 2 (12-bit) pixels. Example: width 1920 and
        // height 1080 in a 10-bit format give (1923/4)=480 groups of 5 bytes, which is 2400 bytes
        // per row and 2,592,000 bytes in all. The p and non-p variants use the same byte counts.
        int bufferSize = inputMediaType.ImageFormat.PixelFormat switch {
            ImagePixelFormatEnum.Bayer_BGGR_10_Packed or
            ImagePixelFormatEnum.Bayer_GRBG_10_Packed or
            ImagePixelFormatEnum.Bayer_GBRG_10_Packed or
            ImagePixelFormatEnum.Bayer_RGGB_10_Packed =>
                ((width + 3) / 4) * 5 * height, // CFA10 pack
            
            ImagePixelFormatEnum.Bayer_BGGR_12_Packed or
            ImagePixelFormatEnum.Bayer_GRBG_12_Packed or
            ImagePixelFormatEnum.Bayer_GBRG_12_Packed or
            ImagePixelFormatEnum.Bayer_RGGB_12_Packed =>
                ((width + 1) / 2) * 3 * height, // CFA12 pack
            
            ImagePixelFormatEnum.Bayer_BGGR_10p_Packed or
            ImagePixelFormatEnum.Bayer_GRBG_10p_Packed or
            ImagePixelFormatEnum.Bayer_GBRG_10p_Packed or
            ImagePixelFormatEnum.Bayer_RGGB_10p_Packed =>
                ((width + 3) / 4) * 5 * height, // CFA10P pack
            
            ImagePixelFormatEnum.Bayer_BGGR_12p_Packed or
            ImagePixelFormatEnum.Bayer_GRBG_12p_Packed or
            ImagePixelFormatEnum.Bayer_GBRG_12p_Packed or
            ImagePixelFormatEnum.Bayer_RGGB_12p_Packed =>
                ((width + 1) / 2) * 3 * height, // CFA12P pack
            
            _ => throw new ArgumentException($"Not a packed format: {inputMediaType.ImageFormat.PixelFormat}", nameof(inputMediaType))
        };
        // Rounds up to a multiple of 4 and then adds one more 32-bit word, so the element count
        // below divides evenly. Example: a 12-bit frame 1921 wide and 1 high needs 961*3=2883
        // bytes, which rounds to 2884 and becomes 2888, or 722 elements.
        bufferSize = ((bufferSize + alignment - 1) & ~(alignment - 1)) + 4;

        // Dynamic usage with CPU write access lets the producer map and overwrite the buffer each
        // frame; BufferAllowRawViews is needed for the raw view described next.
        var bufferDesc = new BufferDescription {
            SizeInBytes = bufferSize,
            Usage = ResourceUsage.Dynamic,
            BindFlags = BindFlags.ShaderResource,
            CpuAccessFlags = CpuAccessFlags.Write,
            OptionFlags = ResourceOptionFlags.BufferAllowRawViews,
            StructureByteStride = 0
        };

        // Direct3D 11 raw buffer views must use R32_Typeless and count 32-bit elements, which is
        // why the byte size was kept a multiple of 4; a raw view lets the shader address the data
        // by byte offset.
        var srvDesc = new ShaderResourceViewDescription {
            Format = Format.R32_Typeless,
            Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.ExtendedBuffer,
            BufferEx = new ShaderResourceViewDescription.ExtendedBufferResource {
                FirstElement = 0,
                ElementCount = bufferSize / 4, // Number of 32-bit elements
                Flags = ShaderResourceViewExtendedBufferFlags.Raw
            }
        };

        // No input textures are requested; the pipeline learns what to allocate only from
        // InputResourceConfig.
        InputTextureConfig = []; // Empty - we don't use textures
        _inputResourceDescriptor = new InputBufferDescriptor(bufferDesc, srvDesc);
    }

    public ImageFormat InputFormat => _inputMediaType.ImageFormat;
    public ImageFormat OutputFormat => _outputFormat;

    public Texture2DDescription[] InputTextureConfig { get; }

    public (ShaderResourceViewDescription, int)[]? InputResourceViewConfig => null;

    /// <summary>
    /// Builds a new one-element array on every read, each wrapping the same descriptor made in the
    /// constructor.
    /// </summary>
    public InputResourceDescriptor[]? InputResourceConfig => new[] { _inputResourceDescriptor };

    public InputResourceViewConfig[]? InputResourceViewConfigs => null;

    public IEffectTexture? Output => _output;

    /// <summary>
    /// Unpacking changes only the sample depth, so the output has the same width and height as the
    /// input.
    /// </summary>
    public Size GetOutputSize(Size inputSize) => inputSize; // Unpacking doesn't change dimensions

    public void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture) {
        ArgumentNullException.ThrowIfNull(srcTexture, nameof(srcTexture));
        ArgumentNullException.ThrowIfNull(dstTexture, nameof(dstTexture));

        // Validate output is R16_UNorm or R16_Typeless
        if (dstTexture.Texture.Description.Format is not (Format.R16_UNorm or Format.R16_Typeless)) {
            // Only R16 destinations are accepted because Process writes through an R16_UNorm view.
            throw new ArgumentException($"Output texture must be R16_UNorm or R16_Typeless, got: {dstTexture.Texture.Description.Format}");
        }

        // Only the destination is used after this; Process reads from the buffer view, so with
        // only this call Process throws.
        _input = srcTexture;
        _output = dstTexture;
    }

    // Store the buffer for processing
    private ShaderResourceView? _inputBufferView;

    /// <summary>
    /// Binds the packed Bayer buffer as input.
    /// </summary>
    public void SetBufferInput(ShaderResourceView bufferView, IEffectTexture dstTexture) {
        ArgumentNullException.ThrowIfNull(bufferView, nameof(bufferView));
        ArgumentNullException.ThrowIfNull(dstTexture, nameof(dstTexture));

        // Validate output is R16_UNorm or R16_Typeless
        if (dstTexture.Texture.Description.Format is not (Format.R16_UNorm or Format.R16_Typeless)) {
            throw new ArgumentException($"Output texture must be R16_UNorm or R16_Typeless, got: {dstTexture.Texture.Description.Format}");
        }

        // The view is only stored, not owned: it is never disposed here, so the caller must keep
        // it alive until Process has run.
        _inputBufferView = bufferView;
        // Replaces any destination set earlier through SetInputOutput; whichever of the two calls
        // ran last decides where Process writes.
        _output = dstTexture;
    }

    public void Process(DeviceContext context) {
        ArgumentNullException.ThrowIfNull(context, nameof(context));

        // SetBufferInput must have been called first, and the width, height and format
        // always come from the media type given at construction.
        if (_inputBufferView == null) {
            throw new InvalidOperationException("No input buffer set. Call SetBufferInput first.");
        }
        if (_output == null) {
            throw new InvalidOperationException("No output texture set.");
        }

        // Get dimensions from input media type
        var width = _inputMediaType.Size.Width;
        var height = _inputMediaType.Size.Height;
        // The packed format goes to UnpackBayer along with the size; the destination texture's own
        // format is not consulted.
        var inputFormat = _inputMediaType.ImageFormat.PixelFormat;

        // Get buffer SRV set by SetBufferInput
        var bufferSrv = _inputBufferView;

        // Create UAV for output texture
        var uavDesc = new UnorderedAccessViewDescription {
            Format = Format.R16_UNorm,
            Dimension = UnorderedAccessViewDimension.Texture2D,
            Texture2D = new UnorderedAccessViewDescription.Texture2DResource {
                MipSlice = 0
            }
        };

        // A new write view over the destination is made on each call; its R16_UNorm format also
        // gives a typed view when the texture is R16_Typeless, which Direct3D requires for
        // typeless resources.
        var outputUav = new UnorderedAccessView(_device, _output.Texture, uavDesc);

        try {
            _gpuUnpacker.UnpackBayer(
                context,
                bufferSrv,
                outputUav,
                width,
                height,
                inputFormat);
        }
        finally {
            // Released in finally so a failing dispatch does not leak the view; the destination
            // texture itself stays with its owner.
            outputUav?.Dispose();
        }
    }

    public void Dispose() {
        // Repeated calls return here and do nothing.
        if (_isDisposed) return;
        // Only the shader wrapper is released; the bound textures and buffer views belong to the
        // caller.
        _gpuUnpacker?.Dispose();
        _isDisposed = true;
    }
}
