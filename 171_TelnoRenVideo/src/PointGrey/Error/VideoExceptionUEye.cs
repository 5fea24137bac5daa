/*
 * Defines an exception that adds an integer error code to the base video exception's error type,
 * message and inner exception, and renders all of them as a multi-line report. Each constructor
 * forwards what it gets to the base and stores the code when one is given.
 */
using System;
using System.Text;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Utilities.Extensions;
using MelraLin.Utils.Extensions;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Common.VideoException;

namespace TelnoRen.Video.PointGrey.Error
{
    public class VideoExceptionUEye : VideoException
    {
        /// <summary>
        /// Stays 0 for constructors that take no int code.
        /// </summary>
        private readonly int _error;

        public override string ToString()
        {
            var str = new StringBuilder();
            str.AppendFormat("VideoExceptionUEye({0}):", ErrorType);
            if (!string.IsNullOrEmpty(Message))
            {
                str.AppendFormat("\n\tMessage: {0}", Message);
            }
            // This line is always written, so an exception built without a code reports 0.
            str.AppendFormat("\n\tuEye Error: {0}", Error);

            if (InnerException != null)
            {
                string innerExString = InnerException.ToString().IndentNewLines();
                str.AppendFormat("\n\tInnerException: {0}", innerExString);
            }
            // StackTrace is null until the exception is thrown, so an instance that was only
            // constructed leaves this section out.
            if (StackTrace != null)
            {
                str.AppendFormat("\n\tStacktrace: {0}", StackTrace.ToString());
            }
            return str.ToString();
        }

        public VideoExceptionUEye(VideoErrorEnum errorType, Exception innerException)
            : base(errorType, innerException)
        {
        }

        public VideoExceptionUEye(VideoErrorEnum errorType, int error)
            : base(errorType)
        {
            _error = error;
        }

        public VideoExceptionUEye(string message, Exception e)
            : base(message, e)
        {
        }

        /// <summary>
        /// The string is passed on to the base as the message.
        /// </summary>
        public VideoExceptionUEye(string gigecameraGetinfoFailed, int error)
            : base(gigecameraGetinfoFailed)
        {
            _error = error;
        }



        /// <summary>
        /// Takes the same data as the string-then-int overload, with the argument order swapped.
        /// </summary>
        public VideoExceptionUEye(int error, string message)
            : base(message)
        {
            _error = error;
        }



        public VideoExceptionUEye(VideoErrorEnum errorType, Exception innerException, int error)
            : base(errorType, innerException)
        {
            _error = error;
        }

        public int Error
        {
            get { return _error; }
        }
    }
}
