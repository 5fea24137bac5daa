/*
 * Lists the stages and failure outcomes of one take capture, followed by alias names.
 */
namespace TelnoRen.Model.Interfaces.Capture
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
        FailedToSerialize,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Uninitialized = NotStarted,
        /// <summary>
        /// Aliases share the value of their target, so Gather == StartedGathering and ToString may
        /// print either name.
        /// </summary>
        Gather = StartedGathering,
        Serialize = StartedSerialize,
        Serializing = StartedSerialize,
        SerializedAll = SerializeFinished,
        SavingTake = StartedSave,
        SaveTakeFailed = FailedToSave,
        Timeout = FailedTimeout,
        GatherTimeOut = FailedTimeout,
        Error = FailedUnknown,
        GatherError = FailedToGather,
        GatherCanceledDatasourceError = FailedToGather,
        GatherCanceled = Canceled,
        /// <summary>
        /// Members count from 0, so FailedToSerialize is 13 and 14 is the first value no member
        /// uses.
        /// </summary>
        CreatingTake = 14,
        // 110 Assessment/AssessmentModel (021 TakeCaptureVM reads Idle as ready to start).
        Success = Completed,
        /// <summary>
        /// Idle is 0, the same as NotStarted and default(TakeCaptureModelStateEnum).
        /// </summary>
        Idle = NotStarted,
    }
}
