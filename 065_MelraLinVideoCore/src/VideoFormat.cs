/*
 * Value type that describes a frame layout as pixel format, color range and color space.
 * Constructors that omit the range or the space derive them from the pixel format, and for the
 * space also from the frame size, through GuessColorRange and GuessColorSpace. Equality and
 * hashing cover all three parts, and IsDefault compares against Unspecified.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core
{
    public struct VideoFormat : IEquatable<VideoFormat>
    {
        /// <summary>
        /// Without a size the space is only Rgb or Unspecified. For example, YUV420P gives Partial
        /// and Unspecified.
        /// </summary>
        public VideoFormat(VideoPixelFormatEnum pixelFormat)
        {
            PixelFormat = pixelFormat;
            ColorRange = pixelFormat.GuessColorRange();
            ColorSpace = VideoFormatExtensions.GuessColorSpace(pixelFormat);
        }

        public VideoFormat(VideoPixelFormatEnum pixelFormat, ColorRange colorRange, ColorSpace colorSpace)
        {
            PixelFormat = pixelFormat;
            ColorRange = colorRange;
            ColorSpace = colorSpace;
        }

        public VideoFormat(VideoPixelFormatEnum pixelFormat, ColorSpace colorSpace) : this()
        {
            PixelFormat = pixelFormat;
            ColorRange = PixelFormat.GuessColorRange();
            ColorSpace = colorSpace;
        }

        public VideoFormat(VideoPixelFormatEnum pixelFormat, ColorRange colorRange, Size size) : this()
        {
            PixelFormat = pixelFormat;
            ColorRange = colorRange;
            ColorSpace = VideoFormatExtensions.GuessColorSpace(PixelFormat, size);
        }

        /// <summary>
        /// The size picks the YUV matrix. For example, YUV420P at 1920x1080 gives Partial and
        /// Yuv709, and at 640x480 it gives Partial and Yuv601.
        /// </summary>
        public VideoFormat(VideoPixelFormatEnum pixelFormat, Size size) : this()
        {
            PixelFormat = pixelFormat;
            ColorRange = PixelFormat.GuessColorRange();
            ColorSpace = VideoFormatExtensions.GuessColorSpace(PixelFormat, size);
        }

        /// <summary>
        /// True only when all three parts match Unspecified: Unknown format, Unknown range and Rgb
        /// space.
        /// </summary>
        public bool IsDefault => Equals(Unspecified);

        public VideoPixelFormatEnum PixelFormat { get; }
        /// <summary>
        /// This is the only settable part. Because the type is a struct, setting it on a returned
        /// copy leaves the original unchanged, and the change also alters equality and the hash.
        /// </summary>
        public ColorRange ColorRange { get; set; }
        public ColorSpace ColorSpace { get; }

        public override string ToString() => $"{PixelFormat} ({ColorRange}) ({ColorSpace})";

        #region equality

        public bool Equals(VideoFormat other) =>
            PixelFormat == other.PixelFormat &&
            ColorRange == other.ColorRange &&
            ColorSpace == other.ColorSpace;

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            return obj is VideoFormat objFormat && Equals(objFormat);
        }

        /// <inheritdoc />
        public override int GetHashCode() =>
            ((((int) PixelFormat * 397) ^ (int) ColorRange) * 397) ^ ColorSpace.GetHashCode();

        #endregion

        public static VideoFormat Unspecified = new VideoFormat(VideoPixelFormatEnum.Unknown,
            ColorRange.Unknown, ColorSpace.Rgb);
    }
}
