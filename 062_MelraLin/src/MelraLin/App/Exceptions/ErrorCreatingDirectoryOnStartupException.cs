using System;

namespace MelraLin.App.Exceptions;

/// <summary>Thrown when a data folder (settings, logs, database) cannot be created or written at startup</summary>
public sealed class ErrorCreatingDirectoryOnStartupException : Exception
{
}
