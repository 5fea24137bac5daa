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
}
