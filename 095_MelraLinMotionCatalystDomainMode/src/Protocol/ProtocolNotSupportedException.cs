/*
 * Exception type with the three standard constructors, marked Serializable. The last constructor
 * keeps an inner exception as the cause.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Protocol
{
    [Serializable]
    public class ProtocolNotSupportedException : Exception
    {
        public ProtocolNotSupportedException() { }
        public ProtocolNotSupportedException(string message) : base(message) { }
        public ProtocolNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
