namespace MelraLin.Collect.Core.Calibration
{
    /// <summary>
    /// Undefined is zero and so the default. The AutoFailed values separate a failure the user
    /// confirmed from silent failures caused by load on the plate or by the device being unable to
    /// detect load.
    /// </summary>
    public enum CalibrationEndedResult
    {
        /// <summary>
        /// One of calibration
        /// </summary>
        Undefined,
        /// <summary>
        /// Success
        /// </summary>
        Success,
        /// <summary>
        /// User pressed cancel
        /// </summary>
        Canceled,
        /// <summary>
        /// User pressed skip
        /// </summary>
        Skipped,
        /// <summary>
        /// Fail after timeout on waiting for data
        /// </summary>
        TimedOutWaitingForData,
        /// <summary>
        /// Error
        /// </summary>
        Error,
        /// <summary>
        /// Failed automatically because user has standing on plate when calibration was started and user confirms it
        /// </summary>
        AutoFailedAndUserDeclined,
        /// <summary>
        /// Fail automatically because user has standing on plate when calibration was started (silently)
        /// </summary>
        AutoFailedSilentlyOnLoadDetected,
        /// <summary>
        /// Fail automatically because device is not able to detect load
        /// </summary>
        AutoFailedSilentlyOnUnableToDetectLoad
    }
}
