/*
 * Wraps a failed uEye driver status code in a VideoException, keeping the number in Error and
 * tagging Data with its symbolic name from UEyeError.CodeName, so 184 tags as
 * IS_STARTER_FW_UPLOAD_NEEDED while an undefined 999 tags as "uEye error 999". Both constructors
 * run the same steps and differ only in whether an error type is passed to the base.
 */
using System;
using System.Text;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.IDS.Error;
public sealed class VideoExceptionUEye : VideoException {
	public VideoExceptionUEye(int error, string message) : base(message) {
		this.Error = error;
		this.AddData(this.Error, "Error");
		Data["SentryTag.UEyeError"] = UEyeError.CodeName(error);
		OverrideErrorType(error);
	}

	public VideoExceptionUEye(VideoErrorEnum errorType, int error, string message) : base(errorType, message) {
		this.Error = error;
		this.AddData(this.Error, "Error");
		Data["SentryTag.UEyeError"] = UEyeError.CodeName(error);
		OverrideErrorType(error);
	}

	/// <summary>
	/// Runs after the base constructor, so code 184 replaces any errorType the caller passed with
	/// VideoNotCompatible.
	/// </summary>
	private void OverrideErrorType(int error) {
		//Check for uEye error 184 -> "uEye error IS_STARTER_FW_UPLOAD_NEEDED"
		if (error == (int)UEyeError.ErrorCodesEnum.IS_STARTER_FW_UPLOAD_NEEDED) {
			base.ErrorType = VideoErrorEnum.VideoNotCompatible;
		}
	}

	public int Error { get; }

	public override string ToString() {
		var sb = new StringBuilder();
		sb.AppendFormat("VideoExceptionUEye({0}):", base.ErrorType);
		if (!String.IsNullOrEmpty(base.Message)) {
			sb.AppendFormat("\n\tMessage: {0}", base.Message);
		}
		sb.AppendFormat("\n\tuEye Error: {0}", Error);
		if (InnerException != null) {
			var innerExceptionString = InnerException.ToString().IndentNewLines();
			sb.AppendFormat("\n\tInnerException: {0}", innerExceptionString);
		}
		if (StackTrace != null) {
			sb.AppendFormat("\n\tStacktrace: {0}", StackTrace);
		}
		return sb.ToString();
	}
}
