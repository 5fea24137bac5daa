/*
 * Describes a video error by its category, an optional exception and a read-only friendly text.
 */
using System;

namespace MelraLin.Video.Core
{
	public interface IVideoError
	{
		VideoErrorEnum ErrorType { get; set; }
		Exception Exception { get; set; }
		string FriendlyExplanation { get; }
	}

	public interface IVideoErrorType
	{
		VideoErrorEnum ErrorType { get; }
	}
}
