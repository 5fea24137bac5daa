/*
 * Value type bundling an error kind, an optional exception and a message.
 */
using System;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public struct PPError
    {
        public PPErrorType ErrorType { get; set; }
        public Exception Exception { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Chaining to this() initialises the auto-property backing fields, which the struct
        /// constructor must do before assigning through the properties.
        /// </summary>
        public PPError(PPErrorType errorType, string message, Exception e)
            : this()
        {
            ErrorType = errorType;
            Exception = e;
            Message = message;
        }
    }
}
