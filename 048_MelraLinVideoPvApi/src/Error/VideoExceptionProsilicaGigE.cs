/*
 * Exception for PvAPI camera failures that adds an optional tErr code to the VideoException
 * category and message. The code stays null when the exception is built from a message or inner
 * exception without a code. ToString builds one tab-indented report of the category, the message,
 * the code name, the inner exception and the stack trace, and uses ProsilicaGigEError.GetErrorText
 * for the code.
 */
using System.Text;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.PvApi.Interop;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.PvApi.Error;

public sealed class VideoExceptionProsilicaGigE : VideoException
{
	private readonly tErr? _gigeError;

	/// <summary>
	/// Leaves GigeError null, so the report prints an empty GigE Error value.
	/// </summary>
	public VideoExceptionProsilicaGigE(VideoErrorEnum errorType, Exception innerException) : base(errorType, innerException)
	{
	}

	public VideoExceptionProsilicaGigE(VideoErrorEnum errorType, tErr gigeError) : base(errorType)
	{
		_gigeError = gigeError;
	}

	public VideoExceptionProsilicaGigE(string message, Exception e) : base(message, e)
	{
		_gigeError = null;
	}

	public VideoExceptionProsilicaGigE(string message, tErr gigeError) : base(message)
	{
		_gigeError = gigeError;
	}

	public VideoExceptionProsilicaGigE(VideoErrorEnum errorType, tErr gigeError, string message) : base(errorType, message)
	{
		_gigeError = gigeError;
	}

	public VideoExceptionProsilicaGigE(VideoErrorEnum errorType, Exception innerException, tErr gigeError) : base(errorType, innerException)
	{
		_gigeError = gigeError;
	}

	public tErr? GigeError => _gigeError;

	public override string ToString()
	{
		var sb = new StringBuilder();
		sb.AppendFormat("VideoExceptionProsilicaGigE({0}):", ErrorType);
		if (!string.IsNullOrEmpty(Message)) sb.AppendFormat("\n\tMessage: {0}", Message);
		// This line is always written, even when no code was given.
		sb.AppendFormat("\n\tGigE Error: {0}", ProsilicaGigEError.GetErrorText(GigeError));
		if (InnerException != null)
		{
			// The inner exception's multi-line text is passed through IndentNewLines before it is
			// appended.
			var innerExceptionStr = InnerException.ToString().IndentNewLines();
			sb.AppendFormat("\n\tInnerException: {0}", innerExceptionStr);
		}
		if (StackTrace != null) sb.AppendFormat("\n\tStacktrace: {0}", StackTrace);
		return sb.ToString();
	}
}
