/*
 * Sealed exception for a malformed take that always requires a message.
 */
using System;

namespace TelnoRen.Model.Interfaces;

public sealed class MalformedTakeException : Exception
{
    public MalformedTakeException(string message)
        : base(message)
    {
    }
}
