/*
 * Treats a compressed image as a single-buffer NativeImage1 and records the buffer's byte count
 * next to its image size.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core;

public sealed class NativeCompressedImage : NativeImage1
{
    public NativeCompressedImage(NativeCompressedImageDef def, NativeBuffer buffer)
        : this(def.MediaType, buffer, def.Size.Size.Size, def.Size.Size.PixelFormat, def.Size.Size.Align)
    {
    }

    /// <summary>
    /// The line size is passed as 0, so GetLineSize returns 0 and GetBufferSpan gives an empty span
    /// for this image.
    /// </summary>
    public NativeCompressedImage(ImageMediaType mediaType, NativeBuffer buffer, Size size, ImagePixelFormatEnum pixelFormatEnum, int align)
       : base(mediaType, buffer, 0, new NativeImageSize(size, pixelFormatEnum, align))
    {
        // The base constructor has already set Size, so it can be read here.
        CompressedSize = new NativeCompressedImageSize(buffer.Size, Size);
    }

    public NativeCompressedImageSize CompressedSize { get; }
}

public readonly record struct NativeCompressedImageSize(ulong BufferSize, NativeImageSize Size);
