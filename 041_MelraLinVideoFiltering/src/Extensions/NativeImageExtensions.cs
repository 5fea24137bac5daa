/*
 * Moves images between files, streams and GPU textures and the NativeImage type. Loading decodes
 * with GDI+ and wraps the bitmap read-only with a cached media type built from its pixel format
 * and size. Saving converts to a 24-bit bitmap first, and the GPU path copies an effect texture
 * back into a BGRA NativeImage under a lock on the device.
 */
using System.Drawing;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Windows;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Processes;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.Extensions;

public static partial class NativeImageExtensions
{
    public static NativeImage LoadImage(this FileInfo file)
    {
        // The decoded bitmap is handed over through Own, so the returned NativeImageBitmap takes
        // charge of disposing it.
        var bitmap = new Bitmap(file.FullName);

        var imageFormat = new ImageFormat(bitmap.PixelFormat.GetImagePixelFormatFromImagingPixelFormat());
        var imageType = ImageMediaType.Cache.CreateCached(imageFormat, new(bitmap.Size.Width, bitmap.Size.Height));            
        return new NativeImageBitmap(bitmap.Own(), imageType, System.Drawing.Imaging.ImageLockMode.ReadOnly);
    }

    public static NativeImage LoadImage(this Stream stream)
    {
        // The local reference is disposed when the method returns, while NativeImageBitmap
        // receives its own shared reference to the same bitmap.
        using var bitmap = new Bitmap(stream!).Own();

        var imageFormat = new ImageFormat(bitmap.Value.PixelFormat.GetImagePixelFormatFromImagingPixelFormat());
        var imageType = ImageMediaType.Cache.CreateCached(imageFormat, new(bitmap.Value.Size.Width, bitmap.Value.Size.Height));            
        return new NativeImageBitmap(bitmap.Share(), imageType, System.Drawing.Imaging.ImageLockMode.ReadOnly);
    }

    public static void SaveToDisk(this Ref<NativeImage> srcImage,
        FileInfo outputFileName,
        System.Drawing.Imaging.ImageFormat imageFormat = null!,
        bool overwrite = true,
        bool open = false)
    {
        // A null argument, which is also the default, falls back to PNG.
        imageFormat ??= System.Drawing.Imaging.ImageFormat.Png;        

        // Converting to Format24bppRgb discards any alpha channel before encoding.
        using var destSample = srcImage.ConvertToBitmap(System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        if (!outputFileName.Directory.Exists)
        {
            outputFileName.Directory.Create();    
        }

        if (!overwrite && File.Exists(outputFileName.FullName) && File.Exists(outputFileName.FullName))
        {
            throw new FileNotFoundException();
        }
            
        destSample.Value.Save(outputFileName.FullName, imageFormat);
        
        if (open)
        {
            // When open is set, the saved path is handed to the Start extension with an empty
            // argument string.
            outputFileName.FullName.Start("");
        }
    }

    public static void SaveToDisk(this Ref<NativeImage> srcImage,
        string outputFileName,
        System.Drawing.Imaging.ImageFormat imageFormat = null!,
        bool overwrite = true,
        bool open = false)
    {
        srcImage.SaveToDisk(new FileInfo(outputFileName), imageFormat, overwrite, open);
    }
    
    public static Ref<NativeImage> ConvertToNativeImage(this IEffectTexture effectTexture, 
        VideoEffectsRendererGpu filterChain, 
        Device device
    )
    {
        // A new pool wrapper and copier are built for each call and disposed on return; only the
        // resulting frame outlives them. A renderer with no OutputMediaType throws
        // InvalidOperationException.
        using var devicewithPools = new DeviceWithPools(device).Own();

        using var gpuCopy = new GpuCopyBackBGRA(
            devicewithPools.Share(),
            filterChain.OutputMediaType ?? throw new InvalidOperationException(),
            new(Core.ImagePixelFormatEnum.BGRA)
        );
        
        Ref<NativeImage> videoFrame;
        // Locking on the Device serializes use of its immediate context with any other code that
        // locks the same object.
        lock (device)
        {
            videoFrame = gpuCopy.Copy(device.ImmediateContext, effectTexture);
        }

        return videoFrame;
    }

    public static Ref<Bitmap> ConvertToBitmap(this IEffectTexture effectTexture, VideoEffectsRendererGpu filterChain, Device device,
        System.Drawing.Imaging.PixelFormat bitmapPixelFormat)
    {
        var videoFrame = effectTexture.ConvertToNativeImage(filterChain, device);
        return videoFrame.ConvertToBitmap(bitmapPixelFormat);
    }
}
