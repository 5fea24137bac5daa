namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Exception for connection attempts when pressure pad doesn't answer
/// </summary>
public sealed class PressurePadConnectNoReplyException : Exception
{
    public PressurePadConnectNoReplyException(string port, Exception innerException)
        : base($"The pressure pad on {port} did not answer while the SDK connected to it.", innerException)
    {
        // The base message is formatted before this check, and a null port still throws
        // ArgumentNullException.
        Port = port ?? throw new ArgumentNullException(nameof(port));
    }

    public string Port { get; }
}
