namespace MelraLin.Video.MobileCamera.Models;

/// <summary>
/// Connection state of a mobile device.
/// </summary>
public enum MobileDeviceState
{
    /// <summary>
    /// Device is not connected.
    /// </summary>
    Disconnected,

    /// <summary>
    /// Device is attempting to connect.
    /// </summary>
    Connecting,

    /// <summary>
    /// Device is connected and ready for commands.
    /// </summary>
    Connected,

    /// <summary>
    /// Device is streaming preview frames.
    /// </summary>
    Streaming,

    /// <summary>
    /// Device is recording video.
    /// </summary>
    Recording,

    /// <summary>
    /// Device is transferring files to PC.
    /// </summary>
    Transferring,

    /// <summary>
    /// Device lost connection and is attempting to reconnect.
    /// </summary>
    Reconnecting,

    /// <summary>
    /// Device encountered an error.
    /// </summary>
    Error
}
