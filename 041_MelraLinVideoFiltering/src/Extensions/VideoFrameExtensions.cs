/*
 * Provides helpers for video frames and images: FFmpeg frame copies, Bitmap views over native
 * image memory, temporary PNG dumps that are opened for viewing, saving GPU effect textures, and
 * loading an image file as a timed video frame. Methods that take a Ref parameter through a using
 * statement dispose it before they return, so callers pass in a reference they give up.
 */
using System.Drawing;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.IO;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Filtering;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.Kernels;
using MelraLin.Video.Utilities;
using MelraLin.Video.Windows;
using SharpDX.Direct3D11;
using Size = MelraLin.Utils.Types.Size;
using TelnoRen.Utilities.Processes;
using TelnoRen.Utilities.Ref;
using MelraLin.Utils.Extensions;
using SharpDX;
using SharpDX.D3DCompiler;
using RectangleF =  SharpDX.RectangleF;

namespace MelraLin.Video.Filtering.Extensions;

public static unsafe class VideoFrameExtensions
{
    /// <summary>
    /// av_frame_copy only copies data and allocates nothing, so the destination frame must already
    /// hold buffers of the same format and size as the source.
    /// </summary>
    public static void Copy(this Ref<IVideoFrame> srcSample, Ref<IVideoFrame> dstSample)
    {            
        using var srcWrapper = new AVFrameWrapper(srcSample);
        using var dstWrapper = new AVFrameWrapper(dstSample);
        // A pointer cannot receive an extension method, so FFmpeg's frame copy is called directly.
        MelraLin.Video.FFmpeg.FFMpegHelper.ThrowExceptionForErr(
            global::FFmpeg.AutoGen.ffmpeg.av_frame_copy(dstWrapper.AVFrame, srcWrapper.AVFrame), "av_frame_copy");
    }

    /// <summary>
    /// The Bitmap is built over plane 0 of the frame with that plane's line size as its stride. It
    /// wraps that memory rather than copying it, so OwnWithDep keeps the frame alive for as long as
    /// the bitmap, even though the incoming reference is disposed on return.
    /// </summary>
    public static Ref<Bitmap> MapToBitmap(Ref<NativeImage> videoFrame, System.Drawing.Imaging.PixelFormat format)
    {                        
        using var owner = videoFrame;
        var imagingBitmapPixel = videoFrame.Value.MediaType.ImageFormat.PixelFormat.GetImagingBitmapPixel();
        if (imagingBitmapPixel != format)
        {
            // The bitmap format must match the frame's own pixel format exactly; both values are
            // attached to the exception data.
            throw new ArgumentException("Format mismatch").AddData(imagingBitmapPixel,"imagingBitmapPixel").AddData(format, "format");
        }

        return new Bitmap(
            videoFrame.Value.MediaType.Size.Width,
            videoFrame.Value.MediaType.Size.Height,
            videoFrame.Value.GetLineSize(0),
            imagingBitmapPixel,
            (IntPtr)videoFrame.Value.GetBuffer(0)
        ).OwnWithDep(videoFrame);
    }
    
    /// <summary>
    /// Without a name, a generated .png temp file is used; with one, the file is named name.png.
    /// Both go to the short-lived temp directory, and delete is passed on to TemporaryFile.
    /// </summary>
    public static TemporaryFile SaveAndOpen(this Ref<Emgu.CV.Mat> srcSample, string? name = null, bool delete = true)
    {
        TemporaryFile tempFile;

        if (name is null)
        {
            tempFile = TemporaryFile.WithExtension(".png", FilePlacementEnum.ShortLivedTempDir,delete);
        }
        else
        {
            tempFile = TemporaryFile.WithSpecificName(name + ".png", FilePlacementEnum.ShortLivedTempDir,delete);    
        }

        using var dispose = srcSample;
            
        srcSample.Value.Save(tempFile.TempFile.FullName);                

        // The PNG is written before being launched, and the returned TemporaryFile lets the caller
        // control the file's lifetime.
        tempFile.FullName.Start();
        
        return tempFile;
    }

    public static TemporaryFile SaveAndOpen(this Ref<NativeImage> srcSample, string? name = null, bool delete = true)
    {                
        TemporaryFile tempFile;

        if (name is null)
        {
            tempFile = TemporaryFile.WithExtension(".png", FilePlacementEnum.ShortLivedTempDir,delete);
        }
        else
        {
            tempFile = TemporaryFile.WithSpecificName(name + ".png", FilePlacementEnum.ShortLivedTempDir,delete);    
        }

        using var dispose = srcSample;
            
        // A separate shared reference goes to SaveToDisk, and the original is disposed by the
        // using above.
        srcSample.Share().SaveToDisk(tempFile.TempFile);                

        tempFile.FullName.Start();
        
        return tempFile;
    }

    /// <summary>
    /// Uses the renderer's own device and output media type, so the saved image has the size and
    /// format the renderer produces.
    /// </summary>
    public static void SaveToDisk(this VideoEffectsRendererGpu videoEffectsRendererGpu,
        IEffectTexture srcSample,
        FileInfo outputFileName,
        System.Drawing.Imaging.ImageFormat imageFormat
    )
    {                    
        videoEffectsRendererGpu.Device.SaveToDisk(srcSample, 
            videoEffectsRendererGpu.OutputMediaType, 
            outputFileName,
            imageFormat);        
    }

    
    public static Ref<Bitmap> ConvertToBitmap(this IEffectTexture effectTexture, VideoEffectsRendererGpu filterChain,
        Device device,
        System.Drawing.Imaging.PixelFormat bitmapPixelFormat)
    {
        // Reads back a BGRA NativeImage through the GPU copy path, then converts it to a bitmap in
        // the requested pixel format.
        var videoFrame = effectTexture.ConvertToNativeImage(filterChain, device);
        return videoFrame.ConvertToBitmap(bitmapPixelFormat);
    }
    

    public static void SaveToDisk(this Device device,
        IEffectTexture srcSample,
        ImageMediaType imageMediaType,
        FileInfo outputFileName,
        System.Drawing.Imaging.ImageFormat imageFormat
        )
    {
            
        using var devicewithPools = new DeviceWithPools(device).Own();

        using var gpuCopy = new GpuCopyBackBGRA(
            devicewithPools.Share(),
            imageMediaType,
            new(ImagePixelFormatEnum.BGRA)
        );

        // Both the GPU read-back and the disk write happen while the device lock is held, so other
        // code locking the device waits for the file to be saved.
        lock (device)
        {
            var destSample = gpuCopy.Copy(device.ImmediateContext, srcSample);            
            destSample.SaveToDisk(outputFileName, imageFormat);
        }
                
    }
    
    public static void SaveToDisk(this Ref<IVideoFrame> srcFrame,
        FileInfo outputFileName,
        System.Drawing.Imaging.ImageFormat imageFormat,
        bool overwrite = true,
        bool open = false)
    {
        // The frame reference is disposed on return; the image is saved through a separate shared
        // reference taken from it.
        using var disposeFrame = srcFrame;
        srcFrame.Value.ShareImage().SaveToDisk(outputFileName, imageFormat, overwrite, open);        
    }

    public static Ref<IVideoFrame> LoadVideoFrame(FileInfo file,
        TimeSpan timeStart = default,
        TimeSpan timeEnd = default,
        System.Drawing.Imaging.ImageFormat imageFormat = null!)
    {                        
        // The bitmap passes through Own into NativeImageBitmap, which is in turn owned by the
        // VideoFrame, so disposing the returned frame releases the whole chain. Times left at
        // default give a frame spanning zero to zero.
        var bitmap = new Bitmap(file.FullName).Own();

        var imageFormat2 = new ImageFormat(bitmap.Value.PixelFormat.GetImagePixelFormatFromImagingPixelFormat());
        var imageType = ImageMediaType.Cache.CreateCached(imageFormat2, new(bitmap.Value.Size.Width, bitmap.Value.Size.Height));
        return new VideoFrame(
            new NativeImageBitmap(bitmap,imageType, System.Drawing.Imaging.ImageLockMode.ReadOnly).Own<NativeImage>(),
            timeStart,
            timeEnd,
            null
        ).Own<IVideoFrame>();
    }
}
