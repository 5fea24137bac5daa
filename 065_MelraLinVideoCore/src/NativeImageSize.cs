/*
 * Describes an uncompressed frame by size, pixel format and row alignment.
 */
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core;

public readonly record struct NativeImageSize
(
	Size Size,
	ImagePixelFormatEnum PixelFormat,
	int Align = 32
)
{
	/// <summary>
	/// Copies size and pixel format from the media type.
	/// </summary>
	public NativeImageSize(ImageMediaType mediaType, int align = 32)
		: this(mediaType.Size, mediaType.ImageFormat.PixelFormat, align) { }
}
