namespace MelraLin.Video.Core;

/// <summary>
/// Field order; Auto and None join the two explicit orders.
/// </summary>
public enum VideoDeinterlaceFieldOrderEnum
{
	None,
	Tff,
	Bff,
	Auto,
	// Names the FFmpeg filters (054) use.
	TopFieldFirst = Tff,
	BottomFieldFirst = Bff,
	AutoDetect = Auto,
	Unknown = None,
}
