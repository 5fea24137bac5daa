/*
 * Lists the capture stages from gathering through serializing and saving to completion, then the
 * failure and cancel outcomes.
 */
namespace TelnoRen.Model.Capture
{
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
        FailedToSerialize
    }
}
