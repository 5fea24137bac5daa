namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Exception for a pressure pad whose streamer reported an error while it was being initialized, so
/// it could not be opened.
/// </summary>
public sealed class PressurePadNotInitializedException : Exception
{
    public PressurePadNotInitializedException(PressurePadIdentifier identifier, string message, Exception innerException)
        : base($"The pressure pad {identifier} could not be initialized. {message}", innerException)
    {
        Identifier = identifier;
    }

    public PressurePadIdentifier Identifier { get; }
}
