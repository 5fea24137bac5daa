/*
 * Turns RGB24 video frames into channel-major tensors for model input, and crops frames with
 * affine warps, using Emgu CV. Tensor conversion wraps each frame's pixel buffer in a Mat and
 * normalizes it to float with a per-channel mean and standard deviation scaled to 0–255. It then
 * lays the result out channel-major: CHW, or NCHW for batches. Float32 output goes through
 * OpenCV's DNN blob functions, while Float16 and U8 output goes through copy loops into newly
 * allocated unmanaged memory. The crop helpers map an axis-aligned source box onto the output
 * size, either warping the pixels now or returning only the scale and translation for a filter.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Dnn;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Utilities;
using TelnoRen.Utilities.Ref;
using Size = MelraLin.Utils.Types.Size;
using PointF = System.Drawing.PointF;

namespace MelraLin.Video.Filtering.CV;

public static class OpenCvOperations
{
    public static Ref<NativeImage> NormalizeAndConvertToCHWTensor(Ref<NativeImage> imageRef, VideoNormalizationFilter normalizationFilter, ImagePixelFormatEnum outputTensorFormat)
    {
        // Disposing imageRef at exit means the caller hands this reference over. Because it is
        // declared first, it is released after mat and imageNorm, which read its memory.
        using var _ = imageRef;
        var inputPixelFormat = imageRef.Value.MediaType.ImageFormat.PixelFormat;
        // The Mat below assumes three interleaved 8-bit channels, so any other pixel format is
        // rejected before its buffer is touched.
        if (inputPixelFormat != ImagePixelFormatEnum.Rgb24)
        {
            throw new ArgumentOutOfRangeException(nameof(imageRef)).AddData(inputPixelFormat, nameof(inputPixelFormat));
        }
        if (outputTensorFormat != ImagePixelFormatEnum.U8 &&
            outputTensorFormat != ImagePixelFormatEnum.Float16 &&
            outputTensorFormat != ImagePixelFormatEnum.Float32)
        {
            throw new ArgumentOutOfRangeException(nameof(outputTensorFormat)).AddData(outputTensorFormat, nameof(outputTensorFormat));
        }

        // Wraps plane 0's memory and row stride without copying, so mat is valid only while
        // imageRef is alive.
        var mat = new Mat(
            new System.Drawing.Size(imageRef.Value.MediaType.Size.Width, imageRef.Value.MediaType.Size.Height),
            DepthType.Cv8U,
            3,
            imageRef.Value[0],
            imageRef.Value.GetLineSize(0));

        using var _1 = mat;
        using var imageNorm = Normalize(normalizationFilter, mat);

        // Float32 and U8 also receive the frame size; Float16 derives its sizes from the
        // normalized image alone.
        if (outputTensorFormat == ImagePixelFormatEnum.Float32)
        {
            return ConvertToF32(imageNorm, imageRef.Value.MediaType.Size);
        }
        else if (outputTensorFormat == ImagePixelFormatEnum.Float16)
        {
            return ConvertToF16(imageNorm);
        }
        else
        {
            return ConvertToU8(imageNorm, imageRef.Value.MediaType.Size);
        }
    }

    /// <summary>
    /// Writes the normalized image channel-major into a new unmanaged Half buffer, exposed as one
    /// plane that is width columns wide and height×3 rows tall. For a 4×2 image, channel 1, y 1, x
    /// 2 lands at index 1·8 + 1·4 + 2 = 14.
    /// </summary>
    static unsafe Ref<NativeImage> ConvertToF16(Image<Rgb, float> imageNorm)
    {
        var width = imageNorm.Width;
        var height = imageNorm.Height;
        var channels = 3;

        // Byte count is width·height·3·2, so a 4×2 image needs 48 bytes.
        var total_bytes = width * height * channels * Marshal.SizeOf<Half>();

        var outputFormat = new NativeImageSize(new Size(width, height * channels), ImagePixelFormatEnum.Float16, 1);

        var cvMemory = AllocatorMarshalAllocHGlobal.Allocate((ulong)total_bytes);

        var imageFormat = new ImageFormat(ImagePixelFormatEnum.Float16, ColorRange.Jpeg, ColorSpace.Bt470Bg);
        // The row stride is width·2 bytes, which is one row of a single channel.
        using var image = new NativeImage1(ImageMediaType.Cache.CreateCached(imageFormat, new Size(width, height), false, default), cvMemory, width * Marshal.SizeOf<Half>(), outputFormat).Own<NativeImage>();

        var pointerDest = (Half*)cvMemory.DangerousGetHandle();

        for (var channel = 0; channel < channels; channel++)
        {
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var floatValue = imageNorm.Data[y, x, channel];
                    pointerDest[channel * height * width + y * width + x] = (Half)floatValue;
                }
            }
        }

        return image.Share();
    }

    /// <summary>
    /// Normalizes every frame, then packs the frames as consecutive CHW tensors, giving NCHW order.
    /// </summary>
    public static Ref<NativeImage> NormalizeAndConvertToCHWTensor(RefArray<NativeImage> imageRefs, VideoNormalizationFilter normalizationFilter, ImagePixelFormatEnum outputTensorFormat)
    {
        // A one-element array goes straight to the single-image overload, which disposes that
        // element.
        if (imageRefs.Length == 1)
        {
            return NormalizeAndConvertToCHWTensor(imageRefs[0], normalizationFilter, outputTensorFormat);
        }

        using var _ = imageRefs;
        // An empty array reaches this check and throws; the using above still releases imageRefs.
        ArgumentOutOfRangeException.ThrowIfLessThan(imageRefs.Length, 1, nameof(imageRefs.Length));

        var imageRef0 = imageRefs[0];

        // Only the first frame's pixel format is checked, and the Float16 and U8 packers size
        // their buffers from the first frame, so every frame is expected to share its format and
        // dimensions.
        var imageFormat = imageRef0.Value.MediaType.ImageFormat;

        var inputPixelFormat = imageFormat.PixelFormat;

        if (inputPixelFormat != ImagePixelFormatEnum.Rgb24)
        {
            throw new ArgumentOutOfRangeException(nameof(imageRefs)).AddData(inputPixelFormat, nameof(inputPixelFormat));
        }
        if (outputTensorFormat != ImagePixelFormatEnum.U8 &&
            outputTensorFormat != ImagePixelFormatEnum.Float16 &&
            outputTensorFormat != ImagePixelFormatEnum.Float32)
        {
            throw new ArgumentOutOfRangeException(nameof(outputTensorFormat)).AddData(outputTensorFormat, nameof(outputTensorFormat));
        }

        var imagesNorm = new Image<Rgb, float>[imageRefs.Length];

        for (var i = 0; i < imageRefs.Length; i++)
        {
            var imageRef = imageRefs[i];

            var mat = new Mat(
                new System.Drawing.Size(imageRef.Value.MediaType.Size.Width, imageRef.Value.MediaType.Size.Height),
                DepthType.Cv8U,
                3,
                imageRef.Value[0],
                imageRef.Value.GetLineSize(0));

            // Each wrapping Mat is disposed at the end of its iteration, after Normalize has
            // produced a separate float image from it.
            using var _1 = mat;
            imagesNorm[i] = Normalize(normalizationFilter, mat);
        }

        Ref<NativeImage> ret = outputTensorFormat switch
        {
            ImagePixelFormatEnum.Float32 => ConvertToF32(imagesNorm, imageRef0.Value.MediaType.Size),
            ImagePixelFormatEnum.Float16 => ConvertToF16(imagesNorm),
            ImagePixelFormatEnum.U8 => ConvertToU8(imagesNorm),
            _ => throw new ArgumentOutOfRangeException(nameof(outputTensorFormat), outputTensorFormat, null)
        };

        // Every packer copies the float data into its own output, so the normalized images can be
        // released here.
        DisposeUtils.DisposeItems(imagesNorm);

        return ret;
    }

    /// <summary>
    /// Packs the batch with BlobFromImages using scale 1, no mean, no channel swap and no crop. The
    /// resulting float NCHW blob backs the returned image.
    /// </summary>
    private static Ref<NativeImage> ConvertToF32(Image<Rgb, float>[] imagesArray, Size frameSize)
    {
        var blob = new Mat().Own();
        using var vector = new VectorOfMat([.. imagesArray.Select(img => img.Mat)]);
        DnnInvoke.BlobFromImages(vector, blob.Value, 1.0, default, default, false, false, DepthType.Cv32F);

        var blobSizes = blob.Value.SizeOfDimension;
        // Dimension 0 of the NCHW blob is the image count; dimensions 1, 2 and 3 are channels,
        // height and width.
        var numChannels = blobSizes[0];

        // For two 640×480 frames, the media size is 640×960 and the plane is 640 wide by 3·480·2 =
        // 2880 rows.
        var mediaSize = new Size(blobSizes[3], blobSizes[2] * numChannels);
        var outputFormat = new NativeImageSize(new Size(blobSizes[3], blobSizes[1] * blobSizes[2] * numChannels), ImagePixelFormatEnum.Float32, 1);

        var imageFormat = new ImageFormat(ImagePixelFormatEnum.Float32, ColorRange.Jpeg, ColorSpace.Bt470Bg);
        var imageMedia = ImageMediaType.Cache.CreateCached(imageFormat, mediaSize);
        // The blob's owning reference is passed to OwnWith rather than disposed here, because the
        // blob holds the returned pixels.
        var image = new NativeImageCvImage(imageMedia, blob.Value, outputFormat, frameSize.Width * blob.Value.ElementSize).OwnWith<NativeImage>(blob);
        return image;
    }

    /// <summary>
    /// Uses the same Half packing as the single-image version, with each image's block offset by
    /// img·3·height·width elements.
    /// </summary>
    private static unsafe Ref<NativeImage> ConvertToF16(Image<Rgb, float>[] imagesArray)
    {
        var num_images = imagesArray.Length;
        var width = imagesArray[0].Width;
        var height = imagesArray[0].Height;
        var channels = 3;

        var total_bytes = num_images * width * height * channels * Marshal.SizeOf<Half>();

        var outputFormat = new NativeImageSize(new Size(width, height * channels * num_images), ImagePixelFormatEnum.Float16, 1);

        var cvMemory = AllocatorMarshalAllocHGlobal.Allocate((ulong)total_bytes);

        var imageFormat = new ImageFormat(ImagePixelFormatEnum.Float16, ColorRange.Jpeg, ColorSpace.Bt470Bg);

        using var image = new NativeImage1(ImageMediaType.Cache.CreateCached(imageFormat, new Size(width, height * num_images), false, default), cvMemory, width * Marshal.SizeOf<Half>(), outputFormat).Own<NativeImage>();

        var pointerDest = (Half*)cvMemory.DangerousGetHandle();

        for (var img = 0; img < num_images; img++)
        {
            for (var channel = 0; channel < channels; channel++)
            {
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var floatValue = imagesArray[img].Data[y, x, channel];
                        // For two 4×2 images, image 1, channel 0, y 0, x 0 goes to index 24,
                        // directly after image 0's 24 values.
                        pointerDest[img * channels * height * width + channel * height * width + y * width + x] = (Half)floatValue;
                    }
                }
            }
        }

        return image.Share();
    }

    /// <summary>
    /// Returns a new float image holding (pixel − Subtract·255) / (Divide·255) for each channel,
    /// with Subtract and Divide given on a 0–1 scale. With 0.5 for both, pixel 255 becomes 1 and
    /// pixel 0 becomes −1. The caller owns the result.
    /// </summary>
    public static Image<Rgb, float> Normalize(VideoNormalizationFilter normalizationFilter, Mat cvImage)
    {
        // Converting to float first keeps the negative and fractional results that 8-bit
        // arithmetic would clip.
        using var imageNorm = cvImage.ToImage<Rgb, float>();

        var mean = normalizationFilter.Subtract;
        var std = normalizationFilter.Divide;

        var max_pixel_value = 255f;

        // X, Y and Z apply to the R, G and B channels, in that order.
        var subract = new Rgb(mean.X * max_pixel_value, mean.Y * max_pixel_value, mean.Z * max_pixel_value);
        var divi = new Rgb(std.X * max_pixel_value, std.Y * max_pixel_value, std.Z * max_pixel_value);

        using var imageSub = imageNorm.Sub(subract);
        return imageSub.Div(divi);
    }

    /// <summary>
    /// https://emgu.com/wiki/files/5.0.0/document/html/fffd5894-6ba8-b47a-ba23-a7a7e5b49c44.htm
    /// </summary>
    public static Image<TColor, TDepth> Div<TColor, TDepth>(this Image<TColor, TDepth> img, TColor val) where TColor : struct, IColor where TDepth : new()
    {
        // CopyBlank gives a destination of the same size and type. The scalar divides each channel
        // separately, and the output depth is taken from TDepth.
        Image<TColor, TDepth> dest = img.CopyBlank();
        using var scalar = new ScalarArray(val.MCvScalar);
        CvInvoke.Divide(img, scalar, dest, 1.0, CvInvoke.GetDepthType(typeof(TDepth)));
        return dest;
    }

    /// <summary>
    /// Single-frame Float32 path: BlobFromImage yields a 1×3×H×W float blob, exposed as one plane
    /// that is width columns wide and 3·height rows tall.
    /// </summary>
    private static Ref<NativeImage> ConvertToF32(Image<Rgb, float> imageNorm, Size frameSize)
    {
        var blob = new Mat().Own();
        DnnInvoke.BlobFromImage(imageNorm, blob.Value, 1.0, default, default, false, false, DepthType.Cv32F);

        var outputFormat = new NativeImageSize(new Size(blob.Value.SizeOfDimension[3], blob.Value.SizeOfDimension[2] * 3), ImagePixelFormatEnum.Float32, 1);

        var imageFormat = new ImageFormat(ImagePixelFormatEnum.Float32, ColorRange.Jpeg, ColorSpace.Bgr);
        // The row stride is the frame width times the blob's element size, which is one row of one
        // channel.
        var image = new NativeImageCvImage(ImageMediaType.Cache.CreateCached(imageFormat, frameSize), blob.Value, outputFormat, frameSize.Width * blob.Value.ElementSize).OwnWith<NativeImage>(blob);
        return image;
    }

    /// <summary>
    /// Maps normalized values back to bytes with (v + 1)·127.5, clamped to 0–255, and stores them
    /// channel-major. This undoes a 0.5/0.5 normalization, where −1 becomes 0 and 1 becomes 255.
    /// </summary>
    private static unsafe Ref<NativeImage> ConvertToU8(Image<Rgb, float> imageNorm, Size frameSize)
    {
        var width = imageNorm.Width;
        var height = imageNorm.Height;
        var channels = 3;

        var total_bytes = width * height * channels;

        var outputFormat = new NativeImageSize(new Size(width, height * channels), ImagePixelFormatEnum.U8, 1);

        var cvMemory = AllocatorMarshalAllocHGlobal.Allocate((ulong)total_bytes);

        var imageFormat = new ImageFormat(ImagePixelFormatEnum.U8, ColorRange.Jpeg, ColorSpace.Bt470Bg);

        using var image = new NativeImage1(ImageMediaType.Cache.CreateCached(imageFormat, frameSize, false, default), cvMemory, width, outputFormat).Own<NativeImage>();

        var pointerDest = (byte*)cvMemory.DangerousGetHandle();

        for (var channel = 0; channel < channels; channel++)
        {
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var floatValue = imageNorm.Data[y, x, channel];
                    // The cast truncates: v = 0 gives 127.5, which is stored as 127, and v = 1.2
                    // gives 280.5, which clamps to 255.
                    var byteValue = (byte)Math.Clamp((floatValue + 1) * 127.5f, 0, 255);
                    pointerDest[channel * height * width + y * width + x] = byteValue;
                }
            }
        }

        return image.Share();
    }

    /// <summary>
    /// Batch U8 packer: it uses the same byte mapping in NCHW order, with the buffer sized from the
    /// first image.
    /// </summary>
    private static unsafe Ref<NativeImage> ConvertToU8(Image<Rgb, float>[] imagesArray)
    {
        var num_images = imagesArray.Length;
        var width = imagesArray[0].Width;
        var height = imagesArray[0].Height;
        var channels = 3;

        var total_bytes = num_images * width * height * channels;
        var outputFormat = new NativeImageSize(new Size(width, height * channels * num_images), ImagePixelFormatEnum.U8, 1);

        var imageFormat = new ImageFormat(ImagePixelFormatEnum.U8, ColorRange.Jpeg, ColorSpace.Bt470Bg);
        var image = ImageMediaType.Cache.CreateCached(imageFormat, new Size(width, height * num_images), false, default);
        var cvMemory = AllocatorMarshalAllocHGlobal.Allocate((ulong)total_bytes);
        // The row stride is width bytes, which is one row of one channel.
        using var image2 = new NativeImage1(image, cvMemory, width, outputFormat).Own<NativeImage>();

        var pointerDest = (byte*)cvMemory.DangerousGetHandle();

        for (var img = 0; img < num_images; img++)
        {
            for (var channel = 0; channel < channels; channel++)
            {
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var floatValue = imagesArray[img].Data[y, x, channel];
                        var byteValue = (byte)Math.Clamp((floatValue + 1) * 127.5f, 0, 255);
                        pointerDest[img * channels * height * width + channel * height * width + y * width + x] = byteValue;
                    }
                }
            }
        }

        return image2.Share();
    }

    /// <summary>
    /// Crops the box [x0, y0, x1, y1] from an RGB24 frame and stretches it to expectedSize with
    /// bilinear sampling. Areas that fall outside the source are filled with backgroundColor, and
    /// the input reference is disposed on exit.
    /// </summary>
    public static Ref<NativeImage> WarpAffine(float[] cropCoords, Size expectedSize, Ref<NativeImage> inputImage, Color backgroundColor)
    {
        using var _ = inputImage;

        // Three corners of a rectangle give an affine map with no rotation or shear. The box needs
        // x0 ≠ x1 and y0 ≠ y1, or the three points are collinear.
        var srcTri = new[]
        {
            new PointF(cropCoords[0], cropCoords[1]), // Top-left corner
            new PointF(cropCoords[2], cropCoords[1]), // Top-right corner
            new PointF(cropCoords[0], cropCoords[3])  // Bottom-left corner
        };

        // Define destination points for the affine transformation
        var dstTri = new[]
        {
           new PointF(0, 0),                           // Destination top-left
           new PointF(expectedSize.Width - 1, 0),        // Destination top-right
           new PointF(0, expectedSize.Height - 1)       // Destination bottom-left
        };

        using var srcMat = new Mat(3, 1, DepthType.Cv32F, 2);
        using var dstMat = new Mat(3, 1, DepthType.Cv32F, 2);
        // Each Mat holds three 2-channel float points, one per corner.
        srcMat.SetTo(srcTri);
        dstMat.SetTo(dstTri);

        // Compute the affine transformation matrix
        using var affineTransformation = CvInvoke.GetAffineTransform(srcMat, dstMat);

        var inputImageMat = new Mat(
            new System.Drawing.Size(inputImage.Value.MediaType.Size.Width, inputImage.Value.MediaType.Size.Height),
            DepthType.Cv8U,
            3,
            inputImage.Value[0],
            inputImage.Value.GetLineSize(0));

        using var __ = inputImageMat;

        using var warpedMat = new Mat().Own();
        // The border scalar is built in R, G, B order to match the Rgb24 channel order of the
        // wrapped frame.
        CvInvoke.WarpAffine(inputImageMat, warpedMat.Value, affineTransformation, new System.Drawing.Size(expectedSize.Width, expectedSize.Height), Inter.Linear, Warp.Default, BorderType.Constant, new MCvScalar(backgroundColor.R, backgroundColor.G, backgroundColor.B));

        var ret = CreateNativeImageFromMat(warpedMat, expectedSize, ImagePixelFormatEnum.Rgb24);

        return ret;
    }

    /// <summary>
    /// Wraps a Mat's pixels as a single-plane NativeImage using the Mat's own row step, and
    /// attaches the Mat's reference to the result as a dependency.
    /// </summary>
    private static Ref<NativeImage> CreateNativeImageFromMat(Ref<Mat> mat, Size size, ImagePixelFormatEnum imagePixelFormatEnum)
    {
        var outputFormat = new NativeImageSize(size, imagePixelFormatEnum, 1);
        var imageFormat = new ImageFormat(imagePixelFormatEnum, ColorRange.Jpeg, ColorSpace.Bt470Bg);
        var image = new NativeImageCvImage(ImageMediaType.Cache.CreateCached(imageFormat, size), mat.Value, outputFormat, mat.Value.Step).OwnWithDep<NativeImage, Mat>(mat);
        return image;
    }

    /// <summary>
    /// Builds a filter from the scale and translation instead of warping pixels now. In the
    /// Matrix3x2, sx and sy sit on the diagonal and tx, ty sit in the translation row.
    /// </summary>
    public static VideoWarpAffineTransformFilter CreateAffineTransformFilterWithOpenCv(
        float[] srcCoords,
        Size outputSize,
        Color backgroundColor)
    {
        CreateWarpAffineParametersWithOpenCv(srcCoords, outputSize, out var sx, out var sy, out var tx, out var ty);
        var affineTransform = new VideoWarpAffineTransformFilter(new Matrix3x2((float)sx, 0, 0, (float)sy, (float)tx, (float)ty), outputSize, backgroundColor);
        return affineTransform;
    }

    /// <summary>
    /// Computes the same transform as WarpAffine without touching any pixels. Example: the box
    /// (100, 50, 300, 250) mapped to 101×101 gives sx = sy = 100/200 = 0.5, tx = −50 and ty = −25.
    /// </summary>
    public static void CreateWarpAffineParametersWithOpenCv(
        float[] srcCoords,
        Size outputSize,
        out double sx,
        out double sy,
        out double tx,
        out double ty)
    {
        var srcTri = new[]
        {
            new PointF(srcCoords[0], srcCoords[1]), // Top-left corner
            new PointF(srcCoords[2], srcCoords[1]), // Top-right corner
            new PointF(srcCoords[0], srcCoords[3])  // Bottom-left corner
        };

        // Define destination points for the affine transformation
        var dstTri = new[]
        {
           new PointF(0, 0),                           // Destination top-left
           new PointF(outputSize.Width - 1, 0),        // Destination top-right
           new PointF(0, outputSize.Height - 1)       // Destination bottom-left
        };

        using var srcMat = new Mat(3, 1, DepthType.Cv32F, 2);
        using var dstMat = new Mat(3, 1, DepthType.Cv32F, 2);

        srcMat.SetTo(srcTri);
        dstMat.SetTo(dstTri);

        // Compute the affine transformation matrix
        using var affineTransformation = CvInvoke.GetAffineTransform(srcMat, dstMat);

        // Only the diagonal and translation terms are read, since for rectangle corners the
        // off-diagonal terms come out as zero.
        sx = affineTransformation.GetValue(0, 0);
        sy = affineTransformation.GetValue(1, 1);
        tx = affineTransformation.GetValue(0, 2);
        ty = affineTransformation.GetValue(1, 2);
    }
}
