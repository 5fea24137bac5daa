/*
 * Serves as the general fallback: it copies any GPU texture to the CPU and then converts it in
 * software with a VideoFormatConverterFFmpeg into the requested output format. Copy moves the
 * texture into a pooled staging texture and wraps that as an image described by the input media
 * type. It then takes a pooled output image sized for the output format and converts into it.
 * Dispose releases the converter, the image pool and the device reference once.
 */
using System.Diagnostics.CodeAnalysis;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Windows;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public sealed class GpuCopyBackFFmpegConvert(
    Ref<DeviceWithPools> deviceWithPools,
    ImageMediaType inputMediaType,
    ImageFormat outputFormat
) : IGpuCopyBack
{
    /// <summary>
    /// The output keeps the size, flip and pixel aspect ratio of the input and replaces only the
    /// format.
    /// </summary>
    public ImageMediaType OutputMediaType { get; } = ImageMediaType.Cache.CreateCached(
        outputFormat,
        inputMediaType.Size,
        inputMediaType.IsFlipped,
        inputMediaType.PixelAR);

    public ImageMediaType InputMediaType { get; } = inputMediaType;
    
    private readonly Ref<DeviceWithPools> _deviceWithPools = deviceWithPools;

    private readonly VideoFormatConverterFFmpeg _formatConverter = new VideoFormatConverterFFmpeg(2);

    private readonly NativeImageSize _nativeImageSize = new NativeImageSize(inputMediaType.Size, outputFormat.PixelFormat, 32);
    
    private readonly NativeImageRefPool _imagePool =
        new NativeImageRefPool(new FFNativeImageAllocator(null), false);
    
    private bool _isDisposed;
    
    public Ref<NativeImage> Copy(DeviceContext deviceContext, IEffectTexture effectTexture)
    {
        var textureDescription = effectTexture.Texture.Description;
        textureDescription.BindFlags = BindFlags.None;
        textureDescription.CpuAccessFlags = CpuAccessFlags.Read;
        textureDescription.Usage = ResourceUsage.Staging | ResourceUsage.Default;
        textureDescription.OptionFlags = ResourceOptionFlags.None;
        
        using var texture2dCopyRef = _deviceWithPools.Value.StagingTexture2DPool.GetObject(textureDescription);
        lock (deviceContext)
        {
            deviceContext.CopyResource(effectTexture.Texture, texture2dCopyRef.Value);
        }

        // The local references are released in reverse order when the method ends, so the staging
        // texture and its mapped image live only through the conversion, while the returned Share
        // keeps the converted image alive.
        using var nativeImageRef = new DxTextureNativeImageRGBA(
            deviceContext,
            InputMediaType,
            texture2dCopyRef.Share(), //sharedRef needs to stay alive as long as nativeImageRef.
            MapMode.Read,
            MapFlags.None,
            null)
        .Own<NativeImage>();
        
        using var imageToConvertRef = _imagePool.GetObject(
            new NativeImageDef(OutputMediaType, _nativeImageSize));
        _formatConverter.Convert(nativeImageRef.Share(), imageToConvertRef.Share(), false);

        return imageToConvertRef.Share();

    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _formatConverter.Dispose();
        _imagePool.Dispose();
        _deviceWithPools.Dispose();
        _isDisposed = true;
    }
}
