namespace TelnoRen.Model.Capture;

enum TakeCaptureExceptionReasonEnum
{
    FailedToGatherData,
    MissingDataAtStart,
    TriggerCallbackTimeout,
    Unknown,
    CaptureFailed,
    RequestedInsufficientData,
    CaptureFalseTrigger,
    PreviousTakeStillCapturing,
    Timeout,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    CollectionStartedTimeout = 9,
}
