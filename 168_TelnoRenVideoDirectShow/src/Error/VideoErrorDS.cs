/*
 * Turns a DirectShowException into an IVideoError that keeps the exception's inner exception and
 * ErrorType; ParseException is a static shortcut for the constructor.
 */
using System;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Error;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Error
{
    public class VideoErrorDS : VideoError
    {
        public VideoErrorDS(DirectShowException exception)
            : base(exception)
        {
            Exception = exception.InnerException;
            ErrorType = exception.ErrorType;
        }

        public static IVideoError ParseException(DirectShowException e)
        {
            return new VideoErrorDS(e);
        }
    }
}
