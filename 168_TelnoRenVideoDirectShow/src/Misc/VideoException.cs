using System;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using IVideoErrorType = TelnoRen.Video.Common.IVideoErrorType;

namespace TelnoRen.Video.DirectShow.Misc
{
	/// <summary>
	/// Exception of the video code that carries the kind of video error it stands for, so a
	/// VideoError made from it reports that kind. Without one it is Unknown.
	/// </summary>
	public class VideoException : Exception, IVideoErrorType
	{
		public VideoException(string message)
			: base(message)
		{
			ErrorType = VideoErrorEnum.Unknown;
		}

		public VideoException(string message, Exception innerException)
			: base(message, innerException)
		{
			ErrorType = VideoErrorEnum.Unknown;
		}

		public VideoException(VideoErrorEnum errorType, Exception innerException)
			: base(errorType.ToString(), innerException)
		{
			ErrorType = errorType;
		}

		public VideoErrorEnum ErrorType { get; protected set; }
	}
}
