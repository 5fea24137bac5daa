namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration
{
    /// <summary>
    /// Reason a forced calibration asks the user for consent. Undefined is 0.
    /// </summary>
    public enum ForcedCalibrationUserConsentType
    {
        Undefined,
        LoadDetected,
        UnableToDetectLoad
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
        FailedTareResidualExceedsTolerance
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
        TareResidualExceedsTolerance
    }

}
