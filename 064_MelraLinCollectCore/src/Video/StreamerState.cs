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
    Opening
}
