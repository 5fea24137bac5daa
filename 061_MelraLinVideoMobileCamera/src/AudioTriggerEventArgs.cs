namespace MelraLin.Video.MobileCamera;

/// <summary>
/// An audio trigger from one phone's microphone (the phone's audioTrigger event), with the trigger moment
/// already converted to the desktop's precision clock.
/// </summary>
public sealed class AudioTriggerEventArgs : EventArgs
{
    public AudioTriggerEventArgs(string deviceId, double level, TimeSpan triggerTimeQpc)
    {
        DeviceId = deviceId;
        Level = level;
        TriggerTimeQpc = triggerTimeQpc;
    }

    /// <summary>The phone that triggered.</summary>
    public string DeviceId { get; }

    /// <summary>Audio level at the trigger, 0.0 to 1.0.</summary>
    public double Level { get; }

    /// <summary>The trigger moment on the desktop's precision clock.</summary>
    public TimeSpan TriggerTimeQpc { get; }
}
