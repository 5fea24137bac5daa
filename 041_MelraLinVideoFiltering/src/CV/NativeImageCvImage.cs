/*
 * Presents an OpenCV Mat as a NativeImage1 by passing a NativeBufferMat over its memory, plus
 * media type, line size and image size, to the base.
 */
using Emgu.CV;
using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.CV;

public sealed class NativeImageCvImage : NativeImage1
{
    public NativeImageCvImage(ImageMediaType mediaType, Mat mat, NativeImageSize imageSize, int lineSize) : base(mediaType, new NativeBufferMat(mat), lineSize, imageSize)
    {
    }
}
