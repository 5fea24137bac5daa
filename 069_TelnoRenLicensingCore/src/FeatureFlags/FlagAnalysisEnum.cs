namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Keys for the analysis modes a license can enable.
    /// </summary>
    public enum FlagAnalysisEnum
    {
        [Flag("ANALYSIS_FORCE_VECTORS", "Enable force vector analysis.")]
        ForceVectors,
        [Flag("ANALYSIS_MOTION_CAPTURE", "Enable motion capture analysis.")]
        MotionCapture,
        [Flag("ANALYSIS_SHAFT_FITTING_PELVIRA", "Enable PelviRa club fitting analysis.")]
        ShaftFittingPelviRa,
        [Flag("ANALYSIS_MOTION_CAPTURE_2", "Enable final motion capture analysis.")]
        MotionCapture2,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("ANALYSIS_FORCE_VECTORS", "Enable force vector analysis.")]
        IsForceVectorsEnabled = ForceVectors,
        [Flag("ANALYSIS_MOTION_CAPTURE", "Enable motion capture analysis.")]
        IsMotionCaptureEnabled = MotionCapture,
        [Flag("ANALYSIS_SHAFT_FITTING_PELVIRA", "Enable PelviRa club fitting analysis.")]
        IsShaftFittingPelviRaEnabled = ShaftFittingPelviRa,
    };
}
