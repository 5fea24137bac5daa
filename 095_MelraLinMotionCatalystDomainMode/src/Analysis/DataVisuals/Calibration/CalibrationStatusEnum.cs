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
        AutomaticCalibrationCompleted
    }
}
