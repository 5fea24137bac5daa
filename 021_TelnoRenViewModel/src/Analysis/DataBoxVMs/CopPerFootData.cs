using MelraLin.DomainModel.Core;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using System.Reflection.Metadata;
using System.Text;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// Represents per-foot and bilateral COP data for COP breakdown visualization.
/// </summary>
public sealed class CopPerFootData : ICopPerFootData
{
    /// <summary>
    /// A null sample leaves all three COP values null. The labels still come from the sport, front
    /// plate for left and back plate for right.
    /// </summary>
    public CopPerFootData(CopSample copSample, bool isOutSideVisibleCopPath, RectWithUnits rect, SportEnum sport)
    {
        IsOutSideVisibleCopPath = isOutSideVisibleCopPath;
        AreaRect = rect;
        CenterCop = copSample?.Cop;

        // Per-foot COP samples from the stance data
        LeftFootCop = copSample?.Stance?.LeftFootCenter;
        RightFootCop = copSample?.Stance?.RightFootCenter;

        LeftFootLabel = GraphEntryTitleHelper.GetForcePlateFrontName(sport);
        RightFootLabel = GraphEntryTitleHelper.GetForcePlateBackName(sport);
    }

    /// <summary>
    /// Gets a value indicating whether the trace is positioned outside the visible COP path.
    /// </summary>
    public bool IsOutSideVisibleCopPath { get; }

    /// <inheritdoc />
    public RectWithUnits AreaRect { get; }

    /// <summary>
    /// Gets the combined/bilateral COP center.
    /// </summary>
    public MelraLin.MotionCatalyst.DomainModel.Types.Length2d? CenterCop { get; }

    /// <summary>
    /// Gets the left foot COP center, or null if not available.
    /// </summary>
    public MelraLin.MotionCatalyst.DomainModel.Types.Length2d? LeftFootCop { get; }

    /// <summary>
    /// Gets the right foot COP center, or null if not available.
    /// </summary>
    public MelraLin.MotionCatalyst.DomainModel.Types.Length2d? RightFootCop { get; }

    /// <summary>
    /// Gets the sport-aware label of the front force plate foot.
    /// </summary>
    public string LeftFootLabel { get; }

    /// <summary>
    /// Gets the sport-aware label of the back force plate foot.
    /// </summary>
    public string RightFootLabel { get; }

    /// <summary>
    /// CenterCop and IsOutSideVisibleCopPath are not included in this text.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.AppendLine("--- CopPerFootData ---");
        sb.AppendLine($"Rect: {AreaRect}");
        sb.AppendLine($"{LeftFootLabel} foot CoP: {LeftFootCop}");
        sb.AppendLine($"{RightFootLabel} foot CoP: {RightFootCop}");

        return sb.ToString();
    }
}
