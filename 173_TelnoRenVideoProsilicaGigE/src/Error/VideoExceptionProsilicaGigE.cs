/*
 * Exception for the Prosilica GigE video code that keeps a camera error code of type tErr
 * alongside the base video error type, message and inner exception. ToString builds a multi-line
 * report from all of these. Constructors that take no tErr leave the code at its default value.
 */
using System;
using System.Diagnostics;
using System.Text;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE.Interop;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Common.VideoException;

namespace TelnoRen.Video.Prosilica.GigE.Error
{
    public class VideoExceptionProsilicaGigE : VideoException
    {
        /// <summary>
        /// Set only by constructors that take a tErr; otherwise it stays default(tErr).
        /// </summary>
        private readonly tErr _gigeError;

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.AppendFormat("VideoExceptionProsilicaGigE({0}):", ErrorType);
            if (!string.IsNullOrEmpty(Message))
            {
                s.AppendFormat("\n\tMessage: {0}", Message);
            }
            // This line is always written, even when no code was supplied, so the text for the
            // default value then appears.
            s.AppendFormat("\n\tGigE Error: {0}", ProsilicaGigEError.GetErrorText(GigeError));
            if (InnerException != null)
            {
                // The inner report's new lines are indented so it nests under this entry.
                string inner = InnerException.ToString().IndentNewLines();
                s.AppendFormat("\n\tInnerException: {0}", inner);
            }

            // StackTrace stays null until the exception has been thrown.
            if (StackTrace != null)
            {
                s.AppendFormat("\n\tStacktrace: {0}", StackTrace.ToString());
            }
            return s.ToString();
        }

        public VideoExceptionProsilicaGigE(VideoErrorEnum errorType, Exception innerException)
            : base(errorType, innerException)
        {
        }

        public VideoExceptionProsilicaGigE(VideoErrorEnum errorType, tErr gigeError) : base(errorType)
        {
            _gigeError = gigeError;
        }

        public VideoExceptionProsilicaGigE(string message, Exception e) : base(message, e)
        {
        }

        /// <summary>
        /// The string goes to the base as the exception message.
        /// </summary>
        public VideoExceptionProsilicaGigE(string gigecameraGetinfoFailed, tErr gigeError): base(gigecameraGetinfoFailed)
        {
            _gigeError = gigeError;
        }

        public VideoExceptionProsilicaGigE(tErr gigeError, string message) : base(message)
        {
            _gigeError = gigeError;
        }

        public VideoExceptionProsilicaGigE(VideoErrorEnum errorType, Exception innerException, tErr gigeError): base(errorType, innerException)
        {
            _gigeError = gigeError;
        }

        public tErr GigeError
        {
            get { return _gigeError; }
        }
    }
}
