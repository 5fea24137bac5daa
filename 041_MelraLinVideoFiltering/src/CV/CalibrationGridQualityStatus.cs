using System;
using UnitsNet;

namespace MelraLin.Video.Filtering.CV;

/// <summary>
/// A simple class that represents Boolean statuses for whether a frame tested a calibration grid cell's requirements.
/// This structure can also be Merged together with another instance to generate a new summary status,
/// which should reflect whether calibration has been done and if motion can be estimated.
/// </summary>
public readonly record struct CalibrationGridQualityStatus
{
    /// <summary>
    /// Counts yaw, pitch and roll; CellQuality divides by the same number written as 3.0, so adding
    /// an indicator means changing both places.
    /// </summary>
    public const int NumberOfQualityIndicators = 3;
    
    public CalibrationGridQualityStatus(bool IsYawed, bool IsPitched, bool IsRolled, int NumberOfFrames)
    {
        this.IsYawed = IsYawed;
        this.IsPitched = IsPitched;
        this.IsRolled = IsRolled;
        this.NumberOfFrames = NumberOfFrames;
    }
    
    public bool IsYawed { get; init; }
    public bool IsPitched { get; init; }
    public bool IsRolled { get; init; }

    public int NumberOfFrames { get; init; }

    /// <summary>
    /// Fraction of indicators set, in steps of one third: yawed and rolled but not pitched gives 2
    /// / 3.0, about 0.67.
    /// </summary>
    public double CellQuality => (0 + (IsYawed ? 1 : 0) + (IsPitched ? 1 : 0) + (IsRolled ? 1 : 0))/ 3.0;

    /// <summary>
    /// Takes the previous summary, and merges it with this status.
    /// In this approach, a frame is considered "good" if it covers any degree of the information that is needed.
    /// </summary>
    /// <param name="previous">The previous calibration status which may or may not be good.</param>
    public static CalibrationGridQualityStatus Merge(CalibrationGridQualityStatus previous, CalibrationGridQualityStatus current)
    {
        // Each flag stays true once any frame has set it, so a cell never loses an axis. The count
        // comes from previous plus one and ignores current's count, so every merge adds exactly
        // one frame.
        return new CalibrationGridQualityStatus(
            previous.IsYawed || current.IsYawed,
            previous.IsPitched || current.IsPitched,
            previous.IsRolled || current.IsRolled,
            previous.NumberOfFrames + 1
        );
    }
    
    /// <summary>
    /// Returns the number of datapoints this status would add to an overall calibration status,
    /// should this status improve the overall status.
    /// This is at most 3 (for 3 different truth fields), and the aggregated result of which booleans are true.
    /// </summary>
    public static int GetDiff(CalibrationGridQualityStatus previous, CalibrationGridQualityStatus current)
    {
        // Counts only axes that go from false to true. An axis the previous status already had
        // adds nothing, so the result runs from 0 to 3 and is never negative.
        return Convert.ToInt32(!previous.IsYawed && current.IsYawed)
        + Convert.ToInt32(!previous.IsPitched && current.IsPitched)
        + Convert.ToInt32(!previous.IsRolled && current.IsRolled);
    }
    
    /// <summary>
    /// Evaluates a <see cref="CalibrationFrameQuality"/> for whether it met quality heuristics.
    /// Checks frame quality against <see cref="CalibrationConfig.PitchDegreeThreshold"/>,
    /// <see cref="CalibrationConfig.YawDegreeThreshold"/>, and <see cref="CalibrationConfig.RollDegreeThreshold"/>
    /// to determine whether the frame improved calibration data.
    /// </summary>
    /// <param name="frame">The target frame to evaluate for quality.</param>
    /// <param name="previousStatus">The status whose frame count is carried over.</param>
    /// <param name="calibrationConfig">The configuration holding the yaw, pitch and roll thresholds in degrees.</param>
    /// <returns>A <see cref="CalibrationGridQualityStatus"/> representing changed data points if this frame was used to calibrate the space.</returns>
    public static CalibrationGridQualityStatus FromFrame(CalibrationFrameQuality frame,
        CalibrationGridQualityStatus previousStatus, CalibrationConfig calibrationConfig)
    {
        // The comparison is strict and uses absolute values, so exactly 20 degrees at the default
        // threshold does not count, while -25 degrees counts just like 25.
        var isYawed = Math.Abs(frame.Yaw.Degrees) > calibrationConfig.YawDegreeThreshold;
        var isPitched = Math.Abs(frame.Pitch.Degrees) > calibrationConfig.PitchDegreeThreshold;
        var isRolled = Math.Abs(frame.Roll.Degrees) > calibrationConfig.RollDegreeThreshold;
        
        // Keeps the previous count unchanged; the frame itself is counted only when the result
        // goes through Merge.
        return new CalibrationGridQualityStatus(isYawed, isPitched, isRolled, previousStatus.NumberOfFrames);
    }

    /// <summary>
    /// Written by hand because the explicit constructor stops the compiler from generating one; the
    /// out parameters follow the constructor's order.
    /// </summary>
    public void Deconstruct(out bool IsYawed, out bool IsPitched, out bool IsRolled, out int NumberOfFrames)
    {
        IsYawed = this.IsYawed;
        IsPitched = this.IsPitched;
        IsRolled = this.IsRolled;
        NumberOfFrames = this.NumberOfFrames;
    }
}
