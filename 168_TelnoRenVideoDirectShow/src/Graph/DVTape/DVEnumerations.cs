/*
 * Defines enumerations for tape device mode, device state and transport playback state.
 */
namespace TelnoRen.Video.DirectShow.Graph.DVTape
{
    public enum DVMode
    {
        None,
        Playback,
        Record
    }

    public enum DeviceState
    {
        Pending
    }

    public enum PlaybackState
    {
        Playing,
        Stopped,
        Paused,
        PlayFastForwarding,
        PlayFastRewinding,
        FastForwarding,
        FastRewinding
    }
}
