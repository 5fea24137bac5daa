/*
 * Copies a GPU texture that is already RGBA32 or BGRA32 into a CPU-readable staging texture and
 * hands it out as a NativeImage, with no shader conversion. The constructor checks the input and
 * output formats against AcceptedFormats and derives the output media type from the input. Copy
 * then checks the live texture's format, takes a staging texture from the shared device pools and
 * copies into it under the device-context lock. Dispose releases the device reference once, and
 * later calls return early.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Windows;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using MapFlags = SharpDX.Direct3D11.MapFlags;

namespace MelraLin.Video.Filtering;

public sealed class GpuCopyBackBGRA : IGpuCopyBack
{
    private bool _isDisposed;

    private readonly Ref<DeviceWithPools> _deviceWithPools;

    public GpuCopyBackBGRA(
        Ref<DeviceWithPools> deviceWithPools,
        ImageMediaType inputMediaType,
        ImageFormat outputImageFormat)
    {
        _deviceWithPools = deviceWithPools;
        InputMediaType = inputMediaType;

        // Both checks use whole ImageFormat equality, so a BGRA32 format with limited range or
        // another color space is rejected even though the pixel layout matches.
        if (!AcceptedFormats.Contains(inputMediaType.ImageFormat))
            throw new ArgumentException("Input video format not supported", nameof(inputMediaType));

        if (!AcceptedFormats.Contains(outputImageFormat))
            throw new ArgumentException("Output video format not supported", nameof(outputImageFormat));

        // The with expression keeps size, flip and aspect ratio from the input and swaps only the
        // image format, for example RGBA32 input delivered as BGRA32.
        OutputMediaType =
            inputMediaType with
            {
                ImageFormat = outputImageFormat
            };
    }

    public static ImageFormat[] AcceptedFormats =
    [
        new ImageFormat(ImagePixelFormatEnum.RGBA32, ColorRange.Full, ColorSpace.BT709),
        new ImageFormat(ImagePixelFormatEnum.BGRA32, ColorRange.Full, ColorSpace.BT709)
    ];

    public Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture effectTexture)
    {
        // The texture's DXGI format is mapped to a pixel format and compared with the input media
        // type, so a texture in another layout fails here before any GPU work.
        if (effectTexture.Texture.Description.Format.GetImagePixelFormat() != InputMediaType.ImageFormat.PixelFormat)
        {
            throw new ArgumentException("Input texture is in unexpected format")
                .AddData(effectTexture.Texture
                    .Description.Format)
                .AddData(OutputMediaType.ImageFormat.PixelFormat);
        }

        // The description is a struct copy, so these edits shape only the staging request and
        // leave the source texture untouched; CPU read access with no bind flags is what lets the
        // copy be mapped.
        var textureDescription = effectTexture.Texture.Description;
        textureDescription.BindFlags = BindFlags.None;
        textureDescription.CpuAccessFlags = CpuAccessFlags.Read;
        textureDescription.Usage = ResourceUsage.Staging | ResourceUsage.Default;
        textureDescription.OptionFlags = ResourceOptionFlags.None;
        var texture2dCopyRef = _deviceWithPools.Value.StagingTexture2DPool.GetObject(textureDescription);
        lock (deviceContext)
        {
            // The staging reference goes to the image without Share, so the image takes over
            // releasing it.
            deviceContext.CopyResource(effectTexture.Texture, texture2dCopyRef.Value);
            return new DxTextureNativeImageRGBA(
                    deviceContext,
                    OutputMediaType,
                    texture2dCopyRef,
                    MapMode.Read,
                    MapFlags.None,
                    OutputMediaType.ImageFormat.PixelFormat)
                .Own<NativeImage>();
        }
    }

    public ImageMediaType OutputMediaType { get; }
    public ImageMediaType InputMediaType { get; }

    public static IEnumerable<ImageFormat> FilterAcceptableFormats(IEnumerable<ImageFormat> outputFormats,
        VideoFormatComparer videoFormatComparer)
        => outputFormats.Intersect(AcceptedFormats, videoFormatComparer);

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _deviceWithPools.Dispose();
        _isDisposed = true;
    }
}
