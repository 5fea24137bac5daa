namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Transitional states sit beside the stable Closed, Open and Started.
/// </summary>
public enum StreamerState
{
    Closed,
    Open,
    Started,
    Starting,
    Stopping,
    Closing,
    Opening,
    // The names the device layers use (120 VideoDevice, 061 VideoDeviceMobileCamera) for the states above.
    Initial = Closed,
    Opened = Open,
    Streaming = Started,
    // States of the mobile camera streamer (061), and the transitional fill of the buffer after Starting (120).
    // (explicit value: after the aliases above it would otherwise repeat Started + 1)
    Buffering = Opening + 1,
    Acquisition,
    Stalled,
    Stopped,
    Failed
}
