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
    }
}
