namespace MelraLin.Video.MobileCamera;

/// <summary>
/// An audio level update from one phone's microphone (the phone's audioLevelUpdate event).
/// </summary>
public sealed class AudioLevelEventArgs : EventArgs
{
    public AudioLevelEventArgs(string deviceId, double level)
    {
        DeviceId = deviceId;
        Level = level;
    }

    /// <summary>The phone the level came from.</summary>
    public string DeviceId { get; }

    /// <summary>Audio level, 0.0 to 1.0.</summary>
    public double Level { get; }
}
