namespace MelraLin.Collect.Core.Calibration
{
    /// <summary>
    /// Defines user cases which are forcing data calibration even they are not been asked, in such cases during data acquiring some messages/warnings/prompts to user needed to be shown
    /// </summary>
    public enum ForcedCalibrationUserConsentType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Load on a plate detected - person was standing on plate
        /// </summary>
        LoadDetected,
        /// <summary>
        /// Zeroset succeded but device for some reason is not able to detect load - diagnostic tell so as Error
        /// </summary>
        UnableToDetectLoad
    }
}
