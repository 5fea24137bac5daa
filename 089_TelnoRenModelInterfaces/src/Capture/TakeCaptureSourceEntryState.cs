namespace TelnoRen.Model.Interfaces.Capture
{
    /// <summary>
    /// State of one capture source; TimedOut, Canceled, Failed and Finished are final.
    /// </summary>
    public enum TakeCaptureSourceEntryState
    {
        NotStarted,
        CaptureCollecting,
        CaptureCollected,
        CaptureSerializing,
        CaptureSerialized,
        Saving,
        TimedOut,
        Canceled,
        Failed,
        Finished,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Gathering = CaptureCollecting,
        Gathered = CaptureCollected,
        Serializing = CaptureSerializing,
        Serialized = CaptureSerialized,
        Timeout = TimedOut,
        Cancelled = Canceled,
        Error = Failed,
        Saved = Finished,
    }
}
