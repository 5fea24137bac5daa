namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Exception for connection attempts whose port setup was aborted (cancelled) by the SDK
/// </summary>
public sealed class PressurePadPortSetupAbortedException : Exception
{
    public PressurePadPortSetupAbortedException(string port, Exception innerException)
        : base($"The setup of the pressure pad port {port} was aborted.", innerException)
    {
        Port = port ?? throw new ArgumentNullException(nameof(port));
    }

    public string Port { get; }
}
