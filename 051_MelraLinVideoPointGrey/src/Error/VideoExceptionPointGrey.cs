/*
 * Carries a FlyCapture2 fc2Error code alongside the VideoException base data and prints everything
 * as a multi-line report. The constructors pass the message, error type or inner exception to the
 * base. They set the code only when one is supplied, and ToString assembles the report from these
 * parts.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using System.Text;
using MelraLin.Video.PointGrey.Interop;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.PointGrey.Error;

public sealed class VideoExceptionPointGrey : VideoException
{
    public VideoExceptionPointGrey(VideoErrorEnum errorType, Exception innerException) : base(errorType, innerException) { }
    public VideoExceptionPointGrey(VideoErrorEnum errorType, fc2Error flycap2Error) : base(errorType)
    {
        Flycap2Error = flycap2Error;
    }

    public VideoExceptionPointGrey(string message) : base(message) { }
    public VideoExceptionPointGrey(string message, Exception e) : base(message, e) { }

    public VideoExceptionPointGrey(string message, fc2Error flycap2Error) : base(message)
    {
        Flycap2Error = flycap2Error;
    }

    /// <summary>
    /// Same as the (message, code) overload with the arguments swapped.
    /// PointGreyError.ThrowExceptionForError calls this form with the code and its description.
    /// </summary>
    public VideoExceptionPointGrey(fc2Error flycap2Error, string message) : base(message)
    {
        Flycap2Error = flycap2Error;
    }

    public VideoExceptionPointGrey(VideoErrorEnum errorType, Exception innerException, fc2Error flycap2Error) : base(errorType, innerException)
    {
        Flycap2Error = flycap2Error;
    }

    public fc2Error Flycap2Error { get; }

    public override string ToString()
    {
        var strbldr = new StringBuilder();
        strbldr.AppendFormat("VideoExceptionPointGrey({0}):", ErrorType);
        if (!string.IsNullOrEmpty(Message))
        {
            strbldr.AppendFormat("\n\tMessage: {0}", Message);
        }
        // Always written, even when no code was passed and the property still holds the default
        // value of fc2Error.
        strbldr.AppendFormat("\n\tFlyCapture2 Error: {0}", Flycap2Error);
        if (InnerException != null)
        {
            string strException = InnerException.ToString().IndentNewLines();
            strbldr.AppendFormat("\n\tInnerException: {0}", strException);
        }
        // StackTrace is null until the exception has been thrown, so an instance that was never
        // thrown prints no trace line.
        if (StackTrace != null)
        {
            strbldr.AppendFormat("\n\tStacktrace: {0}", StackTrace);
        }
        string exceptStr = strbldr.ToString();
        return exceptStr;
    }
}
