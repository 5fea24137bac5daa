namespace MelraLin.Video.Core;

/// <summary>
/// DoubleFramerate yields one output frame per field.
/// </summary>
public enum VideoDeinterlaceOutputModeEnum
{
	None,
	DoubleFramerate,
	KeepFramerate,
	Frame,
	Continuous,
	/// <summary>
	/// Leaves the frames as they are: no deinterlacing (054 adds no yadif filter for it).
	/// </summary>
	ExcludeDeinterlacedFrames,
	// Names the FFmpeg filters (054) use.
	OutputOneFramePerField = DoubleFramerate,
	OutputOneFramePerFrame = KeepFramerate,
	// Yadif mode names the video filters (041) use: 1 or 2 frames out per frame in.
	Yadif10 = KeepFramerate,
	Yadif20 = DoubleFramerate,
}
