/*
 * Exception for protocol failures, optionally wrapping a cause; its Prefix override returns the
 * class name as a string.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Protocol;

public class ProtocolException : BaseCustomException
{
    public ProtocolException(string message) : base(message)
    {
    }

    public ProtocolException(string message, Exception innerException) : base(message, innerException)
    {
    }
    public override string Prefix => nameof(ProtocolException);
}
