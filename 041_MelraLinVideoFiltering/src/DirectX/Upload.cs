/*
 * Copies video frames from CPU memory, or from an existing Direct3D texture, into GPU input
 * resources laid out the way a convert effect asks for, and hands those resources to that effect.
 * The constructor builds the resources and shader views from the convert effect's configuration,
 * choosing one of three layouts. ConfigureConvertEffect then wires the views or a texture wrapper
 * into the convert stage. UploadImage runs once per frame, copying plane i of the image into
 * resource i and, in standalone mode, also into the output texture. One lock serialises uploads,
 * wiring and disposal.
 */
using System.Runtime.InteropServices;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.Convert;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Interop;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using Buffer = System.Buffer;
using DataBox = SharpDX.DataBox;
using IDisposable = System.IDisposable;
using Resource = SharpDX.Direct3D11.Resource;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// Specialized effect for uploading video frames to the GPU.
/// </summary>
public sealed class Upload : IUpload, IDisposable
{
    /// <summary>
    /// Taken from the Ref's Value; the Ref itself is not kept, and Dispose never disposes the
    /// device.
    /// </summary>
    private readonly Device _device;
    private readonly ImageMediaType _inputMediaType;
    /// <summary>
    /// Indexed by view slot, so it can be longer than _inputResources when the effect asks for more
    /// views than resources; slots without a config stay null, which Dispose tolerates.
    /// </summary>
    private readonly ShaderResourceView[] _inputResourceViews;
    /// <summary>
    /// Index i is both the resource slot and the image plane UploadImage copies from, so resource
    /// order must match the frame's plane order.
    /// </summary>
    private readonly Resource[] _inputResources;
    /// <summary>
    /// Guards the resources, _output and the wrapper against a concurrent Dispose during an upload
    /// or reconfiguration.
    /// </summary>
    private readonly System.Threading.Lock _syncLock = new();
    /// <summary>
    /// Empty whenever the convert effect supplied resource descriptors; otherwise it holds the
    /// effect's texture configuration.
    /// </summary>
    private readonly Texture2DDescription[] _textureConfig;
    private bool _isDisposed;
    /// <summary>
    /// Set by SetOutput and cleared by ConfigureConvertEffect; while set, UploadImage also copies
    /// the first input texture into it.
    /// </summary>
    private IEffectTexture? _output;
    /// <summary>
    /// Wraps the single input texture for an IEffectInputOutput convert effect; replaced on each
    /// configuration and disposed before the views and resources.
    /// </summary>
    private EffectTexture? _convertInputWrapper;

    /// <summary>
    /// Picks the layout from the convert effect: descriptors with explicit views, descriptors with
    /// one default view each, or plain Texture2D configs with optional explicit views.
    /// </summary>
    public Upload(
        Ref<Device> device,
        IConvert convertTarget,
        ImageMediaType inputMediaType)
    {
        ArgumentNullException.ThrowIfNull(convertTarget, nameof(convertTarget));
        _device = device.Value;
        _inputMediaType = inputMediaType;

        if (convertTarget.InputResourceConfig is { } resourceDescriptors)
        {
            _inputResources = new Resource[resourceDescriptors.Length];
            // Sized for whichever is larger, the resource count or the view-config count, so every
            // configured view has a slot.
            _inputResourceViews = new ShaderResourceView[Math.Max(resourceDescriptors.Length,
                convertTarget.InputResourceViewConfigs?.Length ?? 0)];

            var resourceViews = convertTarget.InputResourceViewConfigs;
            if (resourceViews != null && resourceViews.Length > 0)
            {
                // All resources are created before any view, because a view config may point at
                // any resource through its ResourceIndex.
                for (var i = 0; i < resourceDescriptors.Length; i++)
                {
                    _inputResources[i] = resourceDescriptors[i].CreateResource(_device);
                }

                for (var i = 0; i < resourceViews.Length; i++)
                {
                    var config = resourceViews[i];

                    // Each ResourceIndex must lie inside the descriptor array, otherwise indexing
                    // throws.
                    _inputResourceViews[i] =
                        new(_device, _inputResources[config.ResourceIndex], config.ResourceViewDescription);
                }

                _textureConfig = Array.Empty<Texture2DDescription>();
                return;
            }

            // Without view configs, each resource gets one default view in the slot with the same
            // index.
            for (var i = 0; i < resourceDescriptors.Length; i++)
            {
                _inputResources[i] = resourceDescriptors[i].CreateResource(_device);

                _inputResourceViews[i] = resourceDescriptors[i].CreateDefaultResourceView(_device, _inputResources[i]);
            }


            _textureConfig = Array.Empty<Texture2DDescription>();
            return;
        }

        // Fallback when the effect gives no resource descriptors; the block that follows only
        // scopes the texture-based setup.
        _textureConfig = convertTarget.InputTextureConfig;
        (ShaderResourceViewDescription resourceViewDescription, int textureIndex)[]? resourceViews2 =
            convertTarget.InputResourceViewConfig;
        {
            _inputResources = new Resource[_textureConfig.Length];
            _inputResourceViews = new ShaderResourceView[Math.Max(_textureConfig.Length, resourceViews2?.Length ?? 0)];

            for (var i = 0; i < _textureConfig.Length; i++)
            {
                // Each texture is created directly from its description.
                _inputResources[i] = new Texture2D(_device, _textureConfig[i]);
            }

            if (resourceViews2 != null)
            {
                for (var i = 0; i < resourceViews2.Length; i++)
                {
                    // The tuple names which created texture the view reads.
                    var (resourceViewDescriptor, resourceIndex) = resourceViews2[i];

                    _inputResourceViews[i] = new(_device, _inputResources[resourceIndex], resourceViewDescriptor);
                }
            }
            else
            {
                // Without view configs, each texture gets a view over the whole texture, created
                // without a view description.
                for (var i = 0; i < _textureConfig.Length; i++)
                {
                    // When there is exactly one stream it corresponds to one txture
                    _inputResourceViews[i] = new(_device, _inputResources[i]);
                }
            }
        }
    }

    /// <summary>
    /// Input and output report the same configured format, and GetOutputSize likewise returns the
    /// size unchanged.
    /// </summary>
    public ImageFormat InputFormat => _inputMediaType.ImageFormat;

    public ImageFormat OutputFormat => _inputMediaType.ImageFormat;

    public ImageMediaType InputMediaType => _inputMediaType;

    public Texture2DDescription[] InputTextureConfig => _textureConfig;

    /// <summary>
    /// Always null; only the texture configuration is exposed through this type.
    /// </summary>
    public InputResourceDescriptor[] InputResourceConfig => null;

    /// <summary>
    /// Output effect texture.
    /// Only initialized in standalone mode.
    /// </summary>
    public IEffectTexture? Output => _output;

    /// <summary>
    /// Standalone mode: after each upload, subresource 0 of the first input texture is copied into
    /// dstTexture. A later ConfigureConvertEffect call clears it.
    /// </summary>
    public void SetOutput(IEffectTexture dstTexture)
    {
        ArgumentNullException.ThrowIfNull(dstTexture, nameof(dstTexture));

        _output = dstTexture;
    }

    /// <summary>
    /// Checked in order: buffer-backed Bayer unpack, buffer-backed mono unpack, then an
    /// IEffectInputOutput with one texture or ConvertYuv. An effect matching none of these is left
    /// unwired without an error.
    /// </summary>
    public void ConfigureConvertEffect(IConvert convertEffect, IEffectTexture outputTexture)
    {
        ArgumentNullException.ThrowIfNull(convertEffect, nameof(convertEffect));
        ArgumentNullException.ThrowIfNull(outputTexture, nameof(outputTexture));

        // Clears standalone mode so UploadImage stops copying into a previous output.
        _output = null;

        // The unpack effects get the raw buffer view only when the upload holds exactly one
        // resource and it is a buffer.
        if (convertEffect is ConvertBayerUnpack convertBayerUnpack
            && _inputResources.Length == 1
            && _inputResources[0] is SharpDX.Direct3D11.Buffer)
        {
            using (_syncLock.EnterScope())
            {
                convertBayerUnpack.SetBufferInput(_inputResourceViews[0], outputTexture);
            }

            return;
        }

        if (convertEffect is ConvertMonoUnpack convertMonoUnpack
            && _inputResources.Length == 1
            && _inputResources[0] is SharpDX.Direct3D11.Buffer)
        {
            using (_syncLock.EnterScope())
            {
                convertMonoUnpack.SetBufferInput(_inputResourceViews[0], outputTexture);
            }

            return;
        }

        if (convertEffect is IEffectInputOutput convertInOut)
        {
            using (_syncLock.EnterScope())
            {
                // A single Texture2D input is handed over as an effect texture instead of as raw
                // views.
                if (_inputResources.Length == 1 && _inputResources[0] is Texture2D inputTexture)
                {
                    // Disposes any wrapper from an earlier call before building a new one.
                    _convertInputWrapper?.Dispose();
                    _convertInputWrapper = null;

                    // The device and input texture stay owned by this Upload, which disposes the
                    // texture itself in Dispose after the wrapper.
                    var deviceRef = new Ref<Device>(_device, new DummyReferenceCounter());
                    Ref<Texture2D>? textureRef = new(inputTexture, new DummyReferenceCounter());

                    _convertInputWrapper = new(deviceRef, inputTexture.Description, true, textureRef);

                    convertInOut.SetInputOutput(_convertInputWrapper, outputTexture);
                    return;
                }

                // ConvertYuv receives the whole view array, which covers inputs with several
                // planes or resources.
                if (convertEffect is ConvertYuv convertYuv)
                {
                    convertYuv.SetInputOutputMultiTexture(_inputResourceViews, outputTexture);
                    return;
                }

                // Any other input/output effect with several or non-texture resources is rejected.
                throw new NotSupportedException(
                    $"Multi-texture Upload→Convert chaining not implemented for {convertEffect.GetType().Name}");
            }
        }
    }

    /// <summary>
    /// For each resource, a Texture2D gets a GPU copy when the frame already holds a D3D texture
    /// and a CPU copy otherwise, a Buffer gets a mapped copy, and any other type throws. A
    /// two-plane frame with two textures copies plane 0 to texture 0 and plane 1 to texture 1.
    /// </summary>
    public void UploadImage(NativeImage image, DeviceContext deviceContext)
    {
        ArgumentNullException.ThrowIfNull(image, nameof(image));
        ArgumentNullException.ThrowIfNull(deviceContext, nameof(deviceContext));

        // Only the size is compared; the image's pixel format is not checked against the
        // configured one.
        if (image.MediaType.Size != _inputMediaType.Size)
        {
            throw new ArgumentException("Image size does not match configured size");
        }

        using (_syncLock.EnterScope())
        {
            // Checked inside the lock so a concurrent Dispose cannot free resources partway
            // through a copy.
            ObjectDisposedException.ThrowIf(_isDisposed, this);

            for (var i = 0; i < _inputResources.Length; i++)
            {
                if (_inputResources[i] is Texture2D dstTexture)
                {
                    // The pixel format decides whether image[0] holds a native texture pointer or
                    // CPU pixel data.
                    if (image.MediaType.ImageFormat.PixelFormat.IsD3DTexture())
                    {
                        CopyVideoFrameTextureToTexture(deviceContext, image, i, dstTexture);
                    }
                    else
                    {
                        CopyVideoFrameImageToTexture(deviceContext, image, i, dstTexture);
                    }

                    continue;
                }

                if (_inputResources[i] is SharpDX.Direct3D11.Buffer dstBuffer)
                {
                    CopyVideoFrameImageToBuffer(deviceContext, image, i, dstBuffer);

                    continue;
                }

                throw new NotSupportedException("Unsupported resource type: " + _inputResources[i].GetType().Name);
            }


            // Runs after every plane is copied; buffer inputs never reach the output copy.
            if (_output != null && _inputResources.Length > 0)
            {
                if (_inputResources[0] is Texture2D inputTexture)
                {
                    // A null region copies the whole of subresource 0, so the output texture must
                    // have a compatible size and format.
                    deviceContext.CopySubresourceRegion(inputTexture, 0, null, _output.Texture, 0);
                }
            }
        }
    }


    public Size GetOutputSize(Size inputSize)
    {
        return inputSize; // No Resize, only upload + color space conversion
    }


    /// <summary>
    /// image[0] is a native ID3D11Texture2D pointer; the extra reference balances the Release done
    /// when the using wrapper is disposed, so the frame keeps its own reference.
    /// </summary>
    private static unsafe void CopyVideoFrameTextureToTexture(DeviceContext deviceContext, NativeImage srcImage,
        int srcSubResourceIndex, Texture2D dstTexture)
    {
        var ptr = (nint)srcImage[0];
        Marshal.AddRef(ptr); // Prevent release when using Texture2D ownership
        using Texture2D texture = new(ptr);

        // A second image entry, if present, gives the source subresource: image[1] = 3 copies
        // subresource 3 into subresource 0 of dstTexture. Otherwise the loop index is used.
        if (srcImage.Length > 1)
        {
            srcSubResourceIndex = (int)(nint)srcImage[1];
        }

        deviceContext.CopySubresourceRegion(texture, srcSubResourceIndex, null, dstTexture, 0);
    }


    /// <summary>
    /// Default-usage textures are filled through UpdateSubresource; every other usage is mapped
    /// with WriteDiscard and filled row by row on the CPU.
    /// </summary>
    private unsafe void CopyVideoFrameImageToTexture(DeviceContext deviceContext, NativeImage srcImage,
        int frameImageIndex, Texture2D dstTexture)
    {
        var srcPointer = srcImage[frameImageIndex];
        var srcLineSize = srcImage.GetLineSize(frameImageIndex);
        var pixelFormat = srcImage.MediaType.ImageFormat.PixelFormat;

        // Default-usage textures cannot be mapped for CPU writes, so the source row pitch is
        // passed as srcLineSize and the region covers the full width and height.
        if (dstTexture.Description.Usage == ResourceUsage.Default)
        {
            DataBox src = new(srcPointer.DangerousGetHandle(), srcLineSize, 0);
            ResourceRegion dstRegion = new(0, 0, 0, dstTexture.Description.Width, dstTexture.Description.Height, 1);
            deviceContext.UpdateSubresource(src, dstTexture, 0, dstRegion);

            return;
        }

        // WriteDiscard hands back memory with undefined contents, so every row must be written
        // below.
        var dstMap = deviceContext.MapSubresource(
            dstTexture,
            0,
            MapMode.WriteDiscard,
            MapFlags.None
        );

        try
        {
            // A one-row texture with packed Bayer data holds the whole frame as one run: rows go
            // back to back at srcLineSize, so 4 rows of 100 bytes land at offsets 0, 100, 200 and
            // 300.
            if (dstTexture.Description.Height == 1 && pixelFormat.IsBayerPackedFormat())
            {
                var destPtr = (byte*)dstMap.DataPointer;
                var sourcePtr = (byte*)(nint)srcPointer;

                for (var i = 0; i < srcImage.MediaType.Size.Height; i++)
                {
                    Buffer.MemoryCopy(sourcePtr, destPtr, srcLineSize, srcLineSize);

                    destPtr += srcLineSize;
                    sourcePtr += srcLineSize;
                }

                return;
            }


            // Equal pitches allow one block copy: 1024-byte lines over 720 rows copy 737280 bytes
            // at once.
            if (dstMap.RowPitch == srcLineSize)
            {
                var srcSize = (ulong)(srcLineSize * dstTexture.Description.Height);
                Buffer.MemoryCopy((byte*)srcPointer, (byte*)dstMap.DataPointer, srcSize, srcSize);
                return;
            }

            // Bytes per row without padding: for packed Bayer the source stride itself, otherwise
            // FFmpeg's line size for this plane at the frame width, so a yuv420p plane 1 at width
            // 1920 gives 960.
            int srcLineSizeWithoutAlignment;
            if (pixelFormat.IsBayerPackedFormat())
            {
                srcLineSizeWithoutAlignment = srcLineSize;
            }
            else
            {
                srcLineSizeWithoutAlignment = libavutil.ImageGetLineSizeMemoized.Invoke((
                    pixelFormat: srcImage.MediaType.ImageFormat.PixelFormat.GetFFmpegFormat(),
                    srcImage.MediaType.Size.Width,
                    frameImageIndex
                ));
            }

            // A destination row shorter than the real pixel data would truncate rows, so this
            // throws with both sizes attached.
            if (dstMap.RowPitch < srcLineSizeWithoutAlignment)
            {
                throw new ArgumentOutOfRangeException(nameof(srcLineSize),
                        "Source line size (without alignment) must be <= to the destination texture RowPitch")
                    .AddData(dstMap.RowPitch, "box.RowPitch")
                    .AddData(srcLineSize, nameof(srcLineSize));
            }

            {
                var destPtr = (byte*)dstMap.DataPointer;
                var sourcePtr = (byte*)(nint)srcPointer;

                // Frames taller than 64 rows are copied with Parallel.For; each row's addresses
                // come only from i, so rows do not depend on each other.
                if (dstTexture.Description.Height > 64)
                {
                    Parallel.For(0, dstTexture.Description.Height, i =>
                    {
                        var destRow = destPtr + i * dstMap.RowPitch;
                        // RowPitch is the room in the destination and only the unpadded width is
                        // copied, so the padding at the end of each destination row is left
                        // unwritten.
                        Buffer.MemoryCopy(sourcePtr + i * srcLineSize, destRow, dstMap.RowPitch,
                            srcLineSizeWithoutAlignment);
                    });
                    return;
                }

                for (var i = 0; i < dstTexture.Description.Height; i++)
                {
                    Buffer.MemoryCopy(sourcePtr, destPtr, dstMap.RowPitch, srcLineSizeWithoutAlignment);

                    destPtr += dstMap.RowPitch;
                    sourcePtr += srcLineSize;
                }
            }
        }
        finally
        {
            // Unmaps even when a copy throws or one of the early returns above is taken.
            deviceContext.UnmapSubresource(dstTexture, 0);
        }
    }

    /// <summary>
    /// Packs the frame's rows into the mapped buffer. Packed Bayer formats drop the source row
    /// padding, and every other format copies whole rows at the source stride.
    /// </summary>
    private unsafe void CopyVideoFrameImageToBuffer(DeviceContext deviceContext, NativeImage srcImage,
        int frameImageIndex, SharpDX.Direct3D11.Buffer dstBuffer)
    {
        var srcPointer = srcImage[frameImageIndex];
        var srcLineSize = srcImage.GetLineSize(frameImageIndex);
        int height = srcImage.MediaType.Size.Height;
        int width = srcImage.MediaType.Size.Width;
        var pixelFormat = srcImage.MediaType.ImageFormat.PixelFormat;

        // Calculate the correct line size for this pixel format
        // For packed Bayer formats, we need to use the effective line size (5 bytes per 4 pixels)
        // rather than the buffer's stride which may include padding
        int effectiveLineSize;
        switch (pixelFormat)
        {
            // Packed Bayer formats: 5 bytes per 4 pixels
            case ImagePixelFormatEnum.RGB_Bayer_GRBG_8Bit_Packed:
            case ImagePixelFormatEnum.RGB_Bayer_RGGB_8Bit_Packed:
            case ImagePixelFormatEnum.RGB_Bayer_GBRG_8Bit_Packed:
            case ImagePixelFormatEnum.RGB_Bayer_BGGR_8Bit_Packed:
                // Width 1920 gives ((1920 + 3) / 4) * 5 = 2400 bytes; width 1921 rounds up to 481
                // groups, 2405 bytes.
                effectiveLineSize = ((width + 3) / 4) * 5; // 5 bytes per 4 pixels
                break;
            case ImagePixelFormatEnum.Y_Bayer_GRBG_8Bit_Packed:
            case ImagePixelFormatEnum.Y_Bayer_RGGB_8Bit_Packed:
            case ImagePixelFormatEnum.Y_Bayer_GBRG_8Bit_Packed:
            case ImagePixelFormatEnum.Y_Bayer_BGGR_8Bit_Packed:
                effectiveLineSize = ((width + 3) / 4) * 5; // 5 bytes per 4 pixels  
                break;

            // Packed 10-bit Bayer formats: 3 bytes per 2 pixels
            case ImagePixelFormatEnum.RGB_Bayer_GRBG_10Bit_Packed:
            case ImagePixelFormatEnum.RGB_Bayer_RGGB_10Bit_Packed:
            case ImagePixelFormatEnum.RGB_Bayer_GBRG_10Bit_Packed:
            case ImagePixelFormatEnum.RGB_Bayer_BGGR_10Bit_Packed:
                // Width 1920 gives ((1920 + 1) / 2) * 3 = 2880 bytes; an odd width rounds up to a
                // whole group.
                effectiveLineSize = ((width + 1) / 2) * 3; // 3 bytes per 2 pixels
                break;
            case ImagePixelFormatEnum.Y_Bayer_GRBG_10Bit_Packed:
            case ImagePixelFormatEnum.Y_Bayer_RGGB_10Bit_Packed:
            case ImagePixelFormatEnum.Y_Bayer_GBRG_10Bit_Packed:
            case ImagePixelFormatEnum.Y_Bayer_BGGR_10Bit_Packed:
                effectiveLineSize = ((width + 1) / 2) * 3; // 3 bytes per 2 pixels
                break;

            case ImagePixelFormatEnum.RGB_Bayer_Y10:
                effectiveLineSize = ((width + 3) / 4) * 5; // 5 bytes per 4 pixels
                break;
            case ImagePixelFormatEnum.RGB_Bayer_Y12:
                effectiveLineSize = ((width + 1) / 2) * 3; // 3 bytes per 2 pixels
                break;

            // Default: use the buffer's line size
            default:
                // With the stride used as the row size, the equal-size branch below copies rows
                // including any padding.
                effectiveLineSize = srcLineSize;
                break;
        }

        // Always read from the buffer using its actual stride (srcLineSize)
        var dstMap = deviceContext.MapSubresource(
            dstBuffer,
            0,
            MapMode.WriteDiscard,
            MapFlags.None
        );

        try
        {
            var destPtr = (byte*)dstMap.DataPointer;
            var sourcePtr = (byte*)(nint)srcPointer;

            // If effective line size differs from source stride, copy line-by-line
            if (effectiveLineSize != srcLineSize)
            {
                // Copy only the effective data from each line (skip the padding)
                for (var i = 0; i < height; i++)
                {
                    // The buffer ends up holding height × effectiveLineSize bytes, with rows back
                    // to back.
                    Buffer.MemoryCopy(sourcePtr, destPtr, effectiveLineSize, effectiveLineSize);
                    destPtr += effectiveLineSize;
                    sourcePtr += srcLineSize; // Advance by source stride to skip padding
                }
            }
            else
            {
                // Data packing matches exactly, can copy line-by-line without padding
                if (height > 64)
                {
                    Parallel.For(0, height, i =>
                    {
                        // Destination offset i × srcLineSize gives the same layout as the
                        // sequential loop below.
                        var destRow = destPtr + i * srcLineSize;
                        Buffer.MemoryCopy(sourcePtr + i * srcLineSize, destRow, srcLineSize, srcLineSize);
                    });
                    return;
                }

                for (var i = 0; i < height; i++)
                {
                    Buffer.MemoryCopy(sourcePtr, destPtr, srcLineSize, srcLineSize);
                    destPtr += srcLineSize;
                    sourcePtr += srcLineSize;
                }
            }
        }
        finally
        {
            // Unmaps even after a copy failure or the parallel path's early return.
            deviceContext.UnmapSubresource(dstBuffer, 0);
        }
    }


    /// <summary>
    /// The first check is a lock-free fast path; the second is needed because another thread may
    /// finish disposing while this one waits for the lock.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        using (_syncLock.EnterScope())
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // The wrapper goes first, then the views, then the resources the views read.
                _convertInputWrapper?.Dispose();
                _convertInputWrapper = null;

                for (var i = 0; i < _inputResourceViews.Length; i++)
                {
                    _inputResourceViews[i]?.Dispose();
                }

                for (var i = 0; i < _inputResources.Length; i++)
                {
                    _inputResources[i]?.Dispose();
                }
            }
            finally
            {
                // Set in finally, so a disposal that throws still marks the object disposed, and
                // later calls return immediately.
                _isDisposed = true;
            }
        }
    }
}
