using System;

namespace MelraLin.App.Exceptions;

/// <summary>Thrown when a data folder (settings, logs, database) cannot be created or written at startup</summary>
public sealed class ErrorCreatingDirectoryOnStartupException : Exception
{
    public ErrorCreatingDirectoryOnStartupException()
    {
    }

    public ErrorCreatingDirectoryOnStartupException(string message) : base(message)
    {
    }

    public ErrorCreatingDirectoryOnStartupException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
