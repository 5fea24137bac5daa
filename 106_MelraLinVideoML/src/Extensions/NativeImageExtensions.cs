using MelraLin.Video.Core;
using TelnoRen.Utilities.Processes;
using SkiaSharp;

namespace MelraLin.Video.ML.Extensions;

public static class NativeImageExtensions
{
    /// <summary>
    /// Save a normalized tensor to a png image on disk.  This is primarily used to debug the inference pipeline further upstream.
    /// </summary>
    public static unsafe void SaveTensorToImage<T>(this NativeImage videoFrameImage, string outPath, bool openImage = false)
        where T : unmanaged
    {
        // The output is width*height bytes of Rgba8888, so each tensor element becomes one byte
        // rather than one pixel. Only plane 0 of the frame is read.
        var imageSize = videoFrameImage.Size.Size;
        var height = imageSize.Height;
        var width = imageSize.Width;

        // Create a new image with same dimensions
        using var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888));

        var nativeBuffer = surface.PeekPixels().GetPixels();
        var span = videoFrameImage[0].ByteSpan;

        fixed (byte* srcPtr = &span.GetPinnableReference())
        {
            // The source must hold at least width*height elements of T.
            TensorHelpers.ConvertTensorToByte<T>((nint)srcPtr, nativeBuffer, width * height);
        }

        using (var image = surface.Snapshot())
        {
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            using var stream = File.OpenWrite(outPath);
            data.SaveTo(stream);
        }

        // Opens the saved file with the shell's default viewer.
        if (openImage)
        {
            outPath.Start();
        }
    }
}
