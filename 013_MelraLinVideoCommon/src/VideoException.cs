/*
 * Defines an exception that carries a VideoErrorEnum reason alongside the usual message and inner
 * exception. Every constructor assigns ErrorType, and its setter also copies the value as a string
 * into the exception's Data under "ErrorType", so code reading only Data still sees the reason.
 * ToString builds a multi-line report from the reason, message, inner exception and stack trace.
 */
using System;
using System.Text;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;

namespace MelraLin.Video.Common
{
    public class VideoException : Exception, IVideoErrorType
    {
        #region ctors

        /// <summary>
        /// Initialize VideoException with error type
        /// </summary>
        /// <param name="errorType">Reason for the exception</param>
        public VideoException(VideoErrorEnum errorType)
        {
            ErrorType = errorType;
        }

        /// <summary>
        /// Initialize VideoException with an inner exception
        /// </summary>
        /// <param name="errorType">Reason for the exception</param>
        /// <param name="innerException">Inner Exception</param>
        public VideoException(VideoErrorEnum errorType, Exception innerException)
            : base(errorType.ToString(), innerException)
        {
            if (innerException is VideoException ve)
            {
                ErrorType = ve.ErrorType;
            }
            ErrorType = errorType;
        }

        public VideoException(VideoErrorEnum errorType, string message)
            : base(message)
        {
            ErrorType = errorType;
        }

        /// <summary>
        /// Adopts the inner exception's reason when it is a VideoException, so wrapping one whose
        /// reason is X still reports X; any other inner exception falls back to the general
        /// VideoError.
        /// </summary>
        public VideoException(string message, Exception innerException)
            : base(message, innerException)
        {
            if (innerException is VideoException ve)
            {
                ErrorType = ve.ErrorType;
            }
            else
            {
                ErrorType = VideoErrorEnum.VideoError;
            }
        }

        /// <summary>
        /// With no reason given, the general VideoError is used.
        /// </summary>
        public VideoException(string message)
            : base(message)
        {
            ErrorType = VideoErrorEnum.VideoError;
        }

        #endregion

        /// <summary>
        /// Written only through the ErrorType setter, which keeps Data in step with it.
        /// </summary>
        private VideoErrorEnum _errorType;

        /// <summary>
        /// Reason for the exception
        /// </summary>
        public VideoErrorEnum ErrorType
        {
            get { return _errorType; }
            protected set
            {
                _errorType = value;
                // The Data indexer overwrites any earlier entry, so repeated sets leave one key
                // holding the latest reason.
                Data["ErrorType"] = value.ToString();
            }
        }

        /// <summary>
        /// Returns ToString with error type and inner exception
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("VideoException({0}):", ErrorType);
            // The Message section is left out when the message is null or empty.
            if (!string.IsNullOrEmpty(Message))
            {
                sb.AppendFormat("\n\tMessage: {0} ", Message);
            }

            if (InnerException != null)
            {
                var innerString = InnerException.ToString().IndentNewLines();
                sb.AppendFormat("\n\tInnerException: {0}", innerString);
            }

            // StackTrace is null for an exception that was never thrown, so the section is omitted
            // then.
            if (StackTrace != null)
            {
                sb.AppendFormat("\n\tStacktrace: {0}", StackTrace);
            }

            return sb.ToString();
        }
    }
}
