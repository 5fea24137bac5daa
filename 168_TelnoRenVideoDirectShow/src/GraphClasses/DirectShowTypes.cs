/*
 * Shared playback types: a callback delegate that reports a change as a PlaybackUpdateType with an
 * untyped value, and enums for the DV mode, the transport state, the status events a playback
 * raises and a device state.
 */
namespace TelnoRen.Video.DirectShow.GraphClasses
{
    public delegate void PlaybackUpdateDelegate(object source, PlaybackUpdateType type, object value);
    
    public enum DVMode
    {
        None = 0,
        Playback,
        Record,
    }
    
    public enum PlaybackUpdateType
    {
        Position = 0,
        Status,
    }
    
    public enum PlaybackState
    {
        Playing = 0,
        Stopped,
        Paused,
        PlayFastForwarding,
        PlayFastRewinding,
        FastForwarding,
        FastRewinding,
    }

    public enum PlaybackStatusType
    {
        Closed = 0,
        Opened,
        Stopped,
        Paused,
        Playing,
        Complete,
        RateChange,
        DurationChanged,
    }
    
    public enum DeviceState
    {
        Pending = 0,
    }
}
