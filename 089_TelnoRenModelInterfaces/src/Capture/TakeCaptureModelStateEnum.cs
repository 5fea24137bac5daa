namespace TelnoRen.Model.Interfaces.Capture
{
    /// <summary>
    /// Capture life cycle in order, from NotStarted to Completed; the Failed and Canceled values
    /// end it early.
    /// </summary>
    public enum TakeCaptureModelStateEnum
    {
        NotStarted,
        StartedGathering,
        GatherFinished,
        StartedSerialize,
        SerializeFinished,
        StartedSave,
        SavingFinished,
        Completed,
        FailedUnknown,
        FailedTimeout,
        FailedToSave,
        Canceled,
        FailedToGather,
        FailedToSerialize,
    }
}
