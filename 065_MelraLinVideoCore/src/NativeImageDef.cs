namespace MelraLin.Video.Core;

/// <summary>
/// Immutable native image definition (media type + size).
/// </summary>
public readonly record struct NativeImageDef(
	ImageMediaType MediaType,
	NativeImageSize Size
);
