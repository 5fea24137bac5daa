/*
 * Defines a video exception that carries a PvNET tErr code alongside the VideoException base data,
 * and turns them into multi-line text. The constructors each fill a different mix of error type,
 * message, inner exception and tErr, and ToString reads them back in a fixed order.
 */
namespace TelnoRen.Video.Prosilica.GigE.Error
{
    using System;
    using System.Text;

    using PvNET;

    using TelnoRen.Utilities.Extensions;
    using TelnoRen.Video.Common;
    using TelnoRen.Video.Interfaces;
    
    public class VideoExceptionGigE : VideoException
    {
        /// <summary>
        /// Set only by the constructors that take a tErr. Otherwise it keeps the default tErr
        /// value, which ToString still prints.
        /// </summary>
        private readonly tErr _gigeError;

        /// <summary>
        /// Always writes the header and the GigE error line, and adds the message and inner
        /// exception only when present, each on its own tab-indented line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("VideoExceptionGigE({0}):", ErrorType);
            if (!string.IsNullOrEmpty(Message))
            {
                sb.AppendFormat("\n\tMessage: {0}", Message);
            }
            sb.AppendFormat("\n\tGigE Error: {0}", GigeError);
            if (this.InnerException != null)
            {
                var innerMessage = this.InnerException.ToString().IndentNewLines();
                sb.AppendFormat("\n\tInnerException: {0}", innerMessage);
            }
            return sb.ToString();
        }


        #region External Constructors
        public VideoExceptionGigE(VideoErrorEnum errorType, Exception innerException) : base(errorType, innerException) { }
        public VideoExceptionGigE(VideoErrorEnum errorType, tErr gigeError) : base(errorType) { _gigeError = gigeError;}
        /// <summary>
        /// Leaves GigeError at its default value.
        /// </summary>
        public VideoExceptionGigE(string message, Exception e) : base(message, e) { }
        public VideoExceptionGigE(string gigecameraGetinfoFailed, tErr gigeError) : base(gigecameraGetinfoFailed) { _gigeError = gigeError; }
        public VideoExceptionGigE(tErr gigeError, string message) : base(message) { _gigeError = gigeError; }
        public VideoExceptionGigE(VideoErrorEnum errorType, Exception innerException, tErr gigeError) : base(errorType, innerException) { _gigeError = gigeError;}
        #endregion
        public tErr GigeError { get { return _gigeError; } }
    }
}
