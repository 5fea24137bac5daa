/*
 * Exception types for the SkyTrak SDK wrapper: one for use before the wrapper is initialized, and
 * a runtime one that carries an RIPEErrType code and puts that code into its message.
 */
using System;
using System.Runtime.Serialization;

namespace MelraLin.Collect.LaunchMonitor.SkyTrak.SdkWrapper
{
    public class STSWNotIntializedException : Exception
    {
        public STSWNotIntializedException()
        {
        }

        public STSWNotIntializedException(string message)
            : base(message)
        {
        }

        public STSWNotIntializedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected STSWNotIntializedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    public class STSWRunTimeException : Exception
    {
        /// <summary>
        /// Set only by the two constructors that take a code; the other constructors leave it at
        /// default(RIPEErrType).
        /// </summary>
        public RIPEErrType ErrorCode { get; }

        public STSWRunTimeException()
        {
        }

        /// <summary>
        /// The format writes the code twice: first as its underlying integer ("D"), then as its
        /// enum name.
        /// </summary>
        public STSWRunTimeException(RIPEErrType errCode, string message) : 
            base($"SkyTrakSW Exception: {message}. Code: {errCode:D}, {errCode}")
        {
            ErrorCode = errCode;
        }

        public STSWRunTimeException(RIPEErrType errCode, string message, Exception inner) : 
            base($"SkyTrakSW Exception: {message}. Code: {errCode:D}, {errCode}", inner)
        {
            ErrorCode = errCode;
        }

        /// <summary>
        /// Passes only the base Exception data on; ErrorCode is not read from info.
        /// </summary>
        protected STSWRunTimeException(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        {
        }
    }
}
