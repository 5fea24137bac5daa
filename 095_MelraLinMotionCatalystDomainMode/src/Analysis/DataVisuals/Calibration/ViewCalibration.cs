using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;

/// <summary>
/// Result of analysis
/// </summary>
[Serializable]
public record ViewCalibration
{
    /// <summary>
    /// Plain backing field, so the flag stays settable even though the other members are init-only.
    /// </summary>
    private bool mIsCalibrated;

    /// <summary>
    /// If <see langword="true"/> calibration done<br/>
    /// Value can be changed to <see langword="false"/> if calibration changed<br/>
    /// In this case it will have <see langword="true"/> when view recalibrated
    /// </summary>
    public bool IsCalibrated { get => mIsCalibrated; set => mIsCalibrated = value; }

    /// <summary>
    /// Starts empty rather than null, so callers can enumerate it before calibration.
    /// </summary>
    public List<PointF> Points { get; init; } = [];

    public PointF Origin { get; init; }

    /// <summary>Timestamp of the most recent successful camera calibration for THIS view type.</summary>
    public DateTime LastUpdate { get; init; } = DateTime.MinValue;
    public int VideoRotation { get; init; }
}

/// <summary>
/// Adds the ordering and deletion rules used while calibration is in progress.
/// </summary>
public sealed record ViewCalibrationProgress : ViewCalibration
{
    public DataVisualViewIdentifier Identifier { get; init; }

    /// <summary>
    /// Position of view in calibration progress
    /// </summary>
    public int SortIndex { get; init; }

    /// <summary>
    /// Main calibration can't be removed
    /// </summary>
    public bool CanDelete { get; init; }
}
