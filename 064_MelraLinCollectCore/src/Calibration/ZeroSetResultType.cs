namespace MelraLin.Collect.Core.Calibration
{
    /// <summary>
    /// Device zero set result.
    /// Determines if zeroset was succeeded, canceled or was skipped by user or if it failed or was failed automatically.
    /// </summary>
    public enum ZeroSetResultType
    {
        /// <summary>
        /// Zero and so the default, meaning neither success nor failure is recorded.
        /// </summary>
        Undefined,
        /// <summary>
        /// Fail after timeout on waiting for data
        /// </summary>
        FailedTimedOutWaitingForData,
        /// <summary>
        /// Failed because load on the plate was detected by constraints.
        /// </summary>
        FailedLoadDetectedByConstraints,
        Canceled,
        Skipped,
        OK,
        /// <summary>
        /// The device failed as a whole (see CalibrationResultDeviceError).
        /// </summary>
        Error
    }
}
