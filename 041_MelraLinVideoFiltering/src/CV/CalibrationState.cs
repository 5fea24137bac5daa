/*
 * Bundles a per-cell quality grid, frame quality, and a coverage value defaulting to 0.0.
 */
namespace MelraLin.Video.Filtering.CV;

public readonly record struct CalibrationState(
    CalibrationGridQualityStatus[,] CalibrationGrid,
    CalibrationFrameQuality CalibrationFrameQuality,
    double Coverage = 0.0);
