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
}
