/*
 * Turns PvAPI tErr status codes into text and exceptions: GetErrorText gives the enum name, and
 * both ThrowExceptionForError overloads do nothing on eErrSuccess and otherwise throw
 * VideoExceptionProsilicaGigE carrying the code.
 */
using System.Diagnostics;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.PvApi.Interop;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Video.PvApi.Error;

public static class ProsilicaGigEError
{
	public static string GetErrorText(tErr? error)
	{
		if (error is not null)
			return error.ToString()!;

		// A null code yields an empty string, which leaves the GigE Error line of an exception
		// report blank.
		return "";
	}

	[DebuggerHidden]
	public static void ThrowExceptionForError(tErr error, string message = "")
	{
		if (error != tErr.eErrSuccess)
		{
			// With the default empty message the text starts with ": " followed by the code name;
			// the category is always VideoErrorEnum.Other here.
			throw new VideoExceptionProsilicaGigE(VideoErrorEnum.Other, error, $"{message}: {GetErrorText(error)}");
		}
	}

	[DebuggerHidden]
	public static void ThrowExceptionForError(VideoErrorEnum errorType, tErr error, string message = "")
	{
		if (error != tErr.eErrSuccess)
		{
			throw new VideoExceptionProsilicaGigE(errorType, error, $"{message}: {GetErrorText(error)}");
		}
	}
}
