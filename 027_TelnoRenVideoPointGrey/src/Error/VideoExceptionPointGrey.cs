/*
 * Wraps a video error in an exception that also carries a FlyCapture2 error code. ToString renders
 * the error type, message, FlyCapture2 code, inner exception and stack trace. Constructors without
 * an fc2Error leave the code at its default value.
 */
using System;
using System.Text;

using MelraLin.Utils.Extensions;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;

using TelnoRen.Video.PointGrey.Interop;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Common.VideoException;

namespace TelnoRen.Video.PointGrey.Error {
  /// <summary>
  /// Exception relating to FlyCapture2 camera errors
  /// </summary>
  public class VideoExceptionPointGrey : VideoException {
    /// <summary>
    /// Only the constructors that take an fc2Error assign this field; the others leave it at the
    /// enum's default.
    /// </summary>
    readonly fc2Error _flycap2Error;

    public override String ToString() {
      var sb = new StringBuilder();
      sb.AppendFormat("VideoExceptionPointGrey({0}):", ErrorType);
      if (!String.IsNullOrEmpty(Message)) {
        sb.AppendFormat("\n\tMessage: {0}", Message);
      }
      // This line is written even when no fc2Error was supplied, so the default value is printed
      // in that case.
      sb.AppendFormat("\n\tFlyCapture2 Error: {0}", Flycap2Error);
      if (InnerException != null) {
        // The inner exception's text goes through IndentNewLines before it is embedded under its
        // heading.
        var innerText = InnerException.ToString().IndentNewLines();
        sb.AppendFormat("\n\tInnerException: {0}", innerText);
      }
      // StackTrace stays null until the exception has been thrown, so an exception that was built
      // but not thrown omits this section.
      if (StackTrace != null) {
        sb.AppendFormat("\n\tStacktrace: {0}", StackTrace.ToString());
      }
      return sb.ToString();
    }
    public VideoExceptionPointGrey(VideoErrorEnum errorType, Exception innerException) : base(errorType, innerException) { }
    public VideoExceptionPointGrey(VideoErrorEnum errorType, fc2Error flycap2Error) : base(errorType) {
      _flycap2Error = flycap2Error;
    }
    public VideoExceptionPointGrey(string message, Exception e) : base(message, e) { }
    /// <summary>
    /// The string is passed to the base class as the message.
    /// </summary>
    public VideoExceptionPointGrey(string gigecameraGetinfoFailed, fc2Error flycap2Error) : base(gigecameraGetinfoFailed)
    {
      _flycap2Error = flycap2Error;
    }
    public VideoExceptionPointGrey(fc2Error flycap2Error, string message) : base(message)
    {
      _flycap2Error = flycap2Error;
    }
    public VideoExceptionPointGrey(VideoErrorEnum errorType, Exception innerException, fc2Error flycap2Error)
      : base(errorType, innerException) {
      _flycap2Error = flycap2Error;
    }

    public fc2Error Flycap2Error {
      get { return _flycap2Error; }
    }
  }
}
