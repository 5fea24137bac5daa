/*
 * Exception signalling that application startup was blocked; the three constructors only pass
 * message and inner exception on to Exception.
 */
using System;

namespace MelraLin.App.Exceptions;

/// <summary>Thrown when the application startup has been blocked</summary>
internal sealed class AppStartupBlockedException : Exception
{
    public AppStartupBlockedException()
    {
    }

    public AppStartupBlockedException(string message) : base(message)
    {
    }

    public AppStartupBlockedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
