namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration
{
    /// <summary>
    /// Reason a forced calibration asks the user for consent. Undefined is 0.
    /// </summary>
    public enum ForcedCalibrationUserConsentType
    {
        Undefined,
        LoadDetected,
        UnableToDetectLoad,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        PlateNotEmpty = LoadDetected,
        LoadDetectedDuringAutoCalibration = LoadDetected,
        BeginForcedAfterAutoFailure = 3,
        BeginForcedImmediately = 4,
        // 110 Notifications/CalibrationNotificationForcePlate: retry after a failed automatic
        // calibration, or consent asked up front.
        Retry = BeginForcedAfterAutoFailure,
        AcceptIfRequired = BeginForcedImmediately,
    }  

    /// <summary>
    /// Outcome of a zero-set. Only OK is the success value; Canceled and Skipped are neither
    /// success nor failure.
    /// </summary>
    public enum ZeroSetResultType
    {
        Undefined,         
        FailedTimedOutWaitingForData,
        FailedLoadDetectedByConstraints,
        Canceled,
        Skipped,
        OK,
        FailedDeviceError,
        FailedTareResidualExceedsTolerance,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Load = FailedLoadDetectedByConstraints,
        DriftedFromZero = FailedTareResidualExceedsTolerance,
        TimedOutWaitingForData = FailedTimedOutWaitingForData,
        TimedOut = FailedTimedOutWaitingForData,
        AlreadyCalibrated = Skipped,
    }

    /// <summary>
    /// Final calibration outcome. AutoFailedSilently members end without asking the user, unlike
    /// AutoFailedAndUserDeclined.
    /// </summary>
    public enum CalibrationEndedResult
    {
        Undefined,
        Success,
        Canceled,
        Skipped,
        TimedOutWaitingForData,
        Error,
        AutoFailedAndUserDeclined,
        AutoFailedSilentlyOnLoadDetected,
        AutoFailedSilentlyOnUnableToDetectLoad,
        LoadDetected,
        TareResidualExceedsTolerance,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Completed_Successfully = Success,
        CalibrationCanceledByUser = Canceled,
        CancelledByTheUser = Canceled,
        SkippedBecauseAlreadyCalibrated = Skipped,
        SkippedBecauseZeroLevelAlreadyWasStored = Skipped,
        FailedDeviceTimedOut = TimedOutWaitingForData,
        CalibrationFailedDueToErrors = Error,
        Completed_WithErrors = Error,
        UserDeclined = AutoFailedAndUserDeclined,
        DeniedByUser = AutoFailedAndUserDeclined,
        RequestToForceDeniedByUser = AutoFailedAndUserDeclined,
        AbortedBecauseLoadWasDetected = AutoFailedSilentlyOnLoadDetected,
        UnableToDetectLoad = AutoFailedSilentlyOnUnableToDetectLoad,
        LoadOnPlateAfterTare = LoadDetected,
        ForcePlateNotZeroedAfterTare = TareResidualExceedsTolerance,
        PlateNotEmptyAfterConsent = 11,
        RecalibrationFailed = 12,
        AutoCalibratedButUserSkippedWarmupPeriod = 13,
        FailedInvalidWeightReading = 14,
        FailedNeedsManualRestart = 15,
        // 110 Notifications/CalibrationNotificationForcePlate: the two post-tare failures it has
        // CalibrationFailureText describe, the timeout, a cancel, and a plate lost mid-calibration.
        WeightTooHeavy = LoadOnPlateAfterTare,
        InvalidCorners = ForcePlateNotZeroedAfterTare,
        TimedOut = TimedOutWaitingForData,
        Cancelled = Canceled,
        Disconnected = 16,
    }

}
