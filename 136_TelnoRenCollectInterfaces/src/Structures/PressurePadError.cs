/*
 * Describes a pressure pad failure: which kind, a readable message and the exception behind it, if
 * any.
 */
using System;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public enum PressurePadErrorType
    {
        Unknown,
        CouldNotConnect,
        LostConnectionDuringRead,
        ErrorReadingData
    }

    public struct PressurePadError
    {
        public PressurePadErrorType ErrorType { get; set; }
        public Exception Exception { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Calling this() zeroes the struct first, which a struct constructor needs before it can
        /// assign auto-properties.
        /// </summary>
        public PressurePadError(PressurePadErrorType errorType, string message, Exception e) : this()
        {
            ErrorType = errorType;
            Exception = e;
            Message = message;
        }
    }

}
