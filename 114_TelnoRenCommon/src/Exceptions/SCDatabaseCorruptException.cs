/*
 * Exception with no extra data; message defaults to an empty string and inner exception to null.
 */
using System;
using System.Diagnostics;

namespace TelnoRen.Common.Exceptions
{
    public class SCDatabaseCorruptException : Exception
    {
        [DebuggerStepThrough]
        public SCDatabaseCorruptException(string message = "", Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
