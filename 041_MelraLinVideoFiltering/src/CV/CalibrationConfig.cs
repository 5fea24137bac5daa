using MelraLin.Video.Filtering.CV;
using UnitsNet;
using UnitsNet.Units;

namespace MelraLin.Video.Filtering.CV;

/// <param name="ArucoBoardConfig">The largest Aruco board that will be useful for tracking camera motion.</param>
/// <param name="MinDetectionPercentage">The percentage of corners that need to be detected for calibration to proceed.</param>
/// <param name="CalibrationCoverageThreshold">The percentage of cells that need to be completed before calibration is done.</param>
/// <param name="RegressionThreshold">The percentage of already calibrated cells that need to be reasonable.</param>
/// <param name="MinCameraDistance">The minimum camera to board distance where accuracy can be assumed.</param>
/// <param name="MaxCameraDistance">The maximum camera to board distance where accuracy can be assumed.</param>
/// <param name="RequiredFramesPerCell">How many frames each cell requires for it to be determined to be "calibrated."
/// This is realistically just 2 or 3 - but you can increase it if you'd like to be safe.</param>
/// <param name="RequiredNumberOfNewQualityFrames">How many new "quality" frames are needed for irregular frames to be accepted.</param>
/// <param name="RequiredQualityDifference">How many percent poor quality frames are needed for irregular frames to be accepted.</param>
/// <param name="YawDegreeThreshold">The number of degrees needed in yaw for a frame to be considered of a "different" quality.</param>
/// <param name="PitchDegreeThreshold">The number of degrees needed in pitch for a frame to be considered of a "different" quality.</param>
/// <param name="RollDegreeThreshold">The number of degrees needed in roll for a frame to be considered of a "different" quality.</param>
/// <param name="GridSizeX">The number of grid cells in the X dimension.</param>
/// <param name="GridSizeY">The number of grid cells in the Y dimension.</param>
public sealed record CalibrationConfig(
    ArucoBoardConfig ArucoBoardConfig,
    double MinDetectionPercentage = 0.50,
    double CalibrationCoverageThreshold = 0.40,
    double RegressionThreshold = 0.95,
    double MinCameraDistance = 0.3,
    double MaxCameraDistance = 1.00,
    int RequiredFramesPerCell = 2,
    int RequiredNumberOfNewQualityFrames = 4,
    int RequiredQualityDifference = 1,
    int YawDegreeThreshold = 20,
    int PitchDegreeThreshold = 20,
    int RollDegreeThreshold = 20,
    int GridSizeX = 5,
    int GridSizeY = 5
)
{
    /// <summary>
    /// Uses every default: 5x5 grid, two frames per cell, 40% coverage and 95% of calibrated cells
    /// reasonable, with yaw, pitch and roll thresholds of 20 degrees each.
    /// </summary>
    public static readonly CalibrationConfig CharucoDefault = new(ArucoBoardConfig.CharucoBig);

    /// <summary>
    /// Coarser 4x4 grid of 16 cells, so 50% coverage means 8 cells; it also needs three new quality
    /// frames rather than four and accepts 90% regression instead of 95%.
    /// </summary>
    public static readonly CalibrationConfig CharucoFast = new(ArucoBoardConfig.CharucoBig)
    {
        RequiredNumberOfNewQualityFrames = 3,
        CalibrationCoverageThreshold = 0.50,
        RegressionThreshold = 0.90,
        GridSizeX = 4,
        GridSizeY = 4,
    };
    
    /// <summary>
    /// Finer 6x6 grid of 36 cells with three frames per cell; the lower 30% coverage still asks for
    /// about 11 cells, more than the 10 the default's 40% of 25 needs.
    /// </summary>
    public static readonly CalibrationConfig CharucoAccurate = new(ArucoBoardConfig.CharucoBig)
    {
        RequiredFramesPerCell = 3,
        RequiredNumberOfNewQualityFrames = 5,
        CalibrationCoverageThreshold = 0.30,
        GridSizeX = 6,
        GridSizeY = 6,
    };
}
