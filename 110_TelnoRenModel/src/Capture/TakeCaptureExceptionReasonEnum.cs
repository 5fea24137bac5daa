namespace TelnoRen.Model.Capture;

enum TakeCaptureExceptionReasonEnum
{
    FailedToGatherData,
    MissingDataAtStart,
    TriggerCallbackTimeout
}
