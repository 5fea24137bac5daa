/*
 * Exception carrying a VideoErrorEnum category and a wrapped exception, both set by the
 * constructor; no message is passed to the base Exception.
 */
using System;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Error
{
    public class DirectShowException : Exception
    {
        public VideoErrorEnum ErrorType { get; set; }
        public Exception InnerException { get; set; }

        public DirectShowException(VideoErrorEnum errorType, Exception innerException)
        {
            ErrorType = errorType;
            InnerException = innerException;
        }
    }
}
