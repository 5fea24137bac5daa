/*
 * Exception for inconsistent data, with the usual constructors: empty, message only, or message
 * plus inner exception.
 */
using System;

namespace TelnoRen.Model.Interfaces;

[Serializable]
public class InconsistencyException : Exception
{
    public InconsistencyException()
    {
    }

    public InconsistencyException(string message)
        : base(message)
    {
    }

    public InconsistencyException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
