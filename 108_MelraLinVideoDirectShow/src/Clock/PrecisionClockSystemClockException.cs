/*
 * Exception thrown when the DirectShow system clock cannot be created, queried, or have its timer
 * resolution configured.
 */
using System;

namespace MelraLin.Video.DirectShow.Clock
{
    public sealed class PrecisionClockSystemClockException : Exception
    {
        public PrecisionClockSystemClockException(string message, Exception exception) 
            : base(message, exception)
        { 
        }

        public PrecisionClockSystemClockException(string message) 
            : base(message)
        {
        }
    }
}
