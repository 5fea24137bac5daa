namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration
{
    /// <summary>
    /// Calibration progress. Only the automatic path has a Completed member.
    /// </summary>
    public enum CalibrationStatusEnum
    {
        NotStarted,
        ManualCalibrationInProgress,
        AutomaticCalibrationInProgress,
        AutomaticCalibrationCompleted,

        // Names 077 CalibrationModel uses for the same states. ToString may print an alias.
        Off = NotStarted,
        Manual = ManualCalibrationInProgress,
        Automatic = AutomaticCalibrationInProgress,
        On = AutomaticCalibrationCompleted
    }
}
