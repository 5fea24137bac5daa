namespace MeXCore
{
    /// <summary>
    /// Whether a device reader is recording.
    /// </summary>
    public enum ReaderState
    {
        Idle,
        Record
    }
}
