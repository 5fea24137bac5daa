namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Represents an error from a pressurepad
/// </summary>
public struct PressurePadError
{
    /// <summary>
    /// In default(PressurePadError), both messages are null despite their non-nullable types.
    /// </summary>
    public readonly PressurePadErrorType Error;
    public readonly string FriendlyErrorMessage;
    public readonly string TechnicalErrorMessage;
    public readonly Exception? Exception;

    public PressurePadError(PressurePadErrorType error, string friendlyErrorMessage, string technicalErrorMessage, Exception? exception)
    {
        Error = error;
        FriendlyErrorMessage = friendlyErrorMessage;
        TechnicalErrorMessage = technicalErrorMessage;
        Exception = exception;
    }
}

/// <summary>
/// Error fired from e.g. the collectors, sent to front end
/// </summary>
public sealed class PressurePadErrorEventArgs : EventArgs
{
    public readonly PressurePadError Error;

    public PressurePadErrorEventArgs(PressurePadError error)
    {
        Error = error;
    }
}

/// <summary>
/// Error event passed as EventHandler Arg
/// </summary>
public sealed class PressurePadErrorEventHandlerArgs : EventArgs
{
    /// <summary>
    /// This is a separate type from PressurePadErrorEventArgs with the same payload. A handler
    /// typed for one does not receive the other.
    /// </summary>
    public readonly PressurePadError Error;

    public PressurePadErrorEventHandlerArgs(PressurePadError error)
    {
        Error = error;
    }
}
