using System;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Common
{
	/// <summary>
	/// A video error raised to an IVideoErrorOwner: its kind, and the exception behind it if any.
	/// </summary>
	public class VideoError : IVideoError
	{
		public VideoError(VideoErrorEnum errorType)
		{
			ErrorType = errorType;
		}

		/// <summary>
		/// The kind is taken from the exception: from its ErrorType when it carries one, else from
		/// the reason name an exception of another generation keeps in Data["ErrorType"] when this
		/// enum has the same name, else Unknown.
		/// </summary>
		public VideoError(Exception exception)
		{
			Exception = exception;
			ErrorType = ErrorTypeOf(exception);
		}

		public VideoErrorEnum ErrorType { get; set; }

		public Exception Exception { get; set; }

		public override string ToString()
		{
			return Exception == null
				? string.Format("VideoError({0})", ErrorType)
				: string.Format("VideoError({0}): {1}", ErrorType, Exception);
		}

		/// <summary>
		/// A sentence for the user on what went wrong and what to do.
		/// </summary>
		public string FriendlyExplanation
		{
			get
			{
				switch (ErrorType)
				{
					case VideoErrorEnum.Unknown:
						return "An unknown error occurred, ensure the video source is supported.";
					case VideoErrorEnum.NotEnoughSystemResources:
						return "Not enough system resources to run the video source. Close other programs and try again.";
					case VideoErrorEnum.CouldNotConnectToVideoSource:
						return "Could not connect to a video input source.";
					case VideoErrorEnum.CouldNotConnectToAudioSource:
						return "Could not connect to an audio input source.";
					case VideoErrorEnum.CouldNotFindMediaLooksScreenCaptureFilter:
						return "Could not find a critical program component (screen capture filter), please reinstall application.";
					case VideoErrorEnum.CouldNotFindADirectshowFilter:
						return "Could not find a critical program component (DirectShow video filter), please reinstall application.";
					case VideoErrorEnum.LargeFPSFluctuation:
						return "The frame rate of the video source varies too much.";
					case VideoErrorEnum.OutOfMemory:
						return "Not enough memory to keep the video. Close other programs or shorten the buffered time.";
					case VideoErrorEnum.DroppingFrames:
						return "The video source is dropping frames.";
					case VideoErrorEnum.PointGreyMissingSDK:
						return "PointGrey SDK not installed, it is not possible to configure a PointGrey camera if the PointGrey FlyCapture2 SDK is not installed. Please install the SDK.";
					case VideoErrorEnum.DeviceLost:
						return "The video device was disconnected. Please reconnect it.";
					case VideoErrorEnum.DriverProblem:
						return "A driver problem occurred. " + (Exception != null ? Exception.Message : string.Empty);
					default:
						return "An unexpected error occurred: " + ErrorType;
				}
			}
		}

		private static VideoErrorEnum ErrorTypeOf(Exception exception)
		{
			if (exception is IVideoErrorType)
			{
				return ((IVideoErrorType)exception).ErrorType;
			}
			if (exception is Interfaces.IVideoErrorType)
			{
				return ((Interfaces.IVideoErrorType)exception).ErrorType;
			}

			VideoErrorEnum errorType;
			var name = exception != null ? exception.Data["ErrorType"] as string : null;
			if (name != null && Enum.TryParse(name, out errorType) && Enum.IsDefined(typeof(VideoErrorEnum), errorType))
			{
				return errorType;
			}
			return VideoErrorEnum.Unknown;
		}
	}
}
