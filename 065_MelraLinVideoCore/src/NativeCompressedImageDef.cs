/*
 * Immutable pairing of a media type with a compressed image size.
 */
namespace MelraLin.Video.Core;

public readonly record struct NativeCompressedImageDef(
	ImageMediaType MediaType,
	NativeCompressedImageSize Size
);
