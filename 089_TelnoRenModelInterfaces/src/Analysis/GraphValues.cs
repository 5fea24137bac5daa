namespace TelnoRen.Model.Interfaces.Analysis;

using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MotionCatalyst.Settings.Gui;

/// <summary>
/// A graphs, typically for one swing of the athlete or one Drift.
/// </summary>
public sealed record GraphValues
{
    public readonly DataBoxType DataBoxType;

    /// <param name="dataBoxType">The type of graph<remarks>may be reprented twice. Then you have a percentage and an absolute value graph.</remarks></param>
    /// <param name="percentage">The percentage graph body. It will be displayed in the front by default or stand alone if <see cref="Absolute"/> is not set.</param>
    /// <param name="absolute">The graph body with absolute values. It will be displayed in the back by default or stand alone if <see cref="Percentage"/> is not set.</param>
    public GraphValues(
        DataBoxType dataBoxType,
        IUnitValue[]? percentage = null,
        IUnitValue[]? absolute = null)
    {
        // A null argument becomes None, so HasValue alone tells whether a plot is present.
        DataBoxType = dataBoxType;
        Percentage = percentage ?? Optional.None<IUnitValue[]>();
        Absolute = absolute ?? Optional.None<IUnitValue[]>();
    }

    /// <summary>
    /// If set, the percentage values of a normal Value plot, if <see cref="DataBoxType"/> is AbsoluteNormalized,
    /// this contains the actual Normalization.
    /// </summary>
    public Optional<IUnitValue[]> Percentage { get; set; }

    /// <summary>
    /// If set, the absolute values of a normal Value plot.
    /// </summary>
    public Optional<IUnitValue[]> Absolute { get; set; }

    /// <summary>
    /// If set, two plots are shown.
    /// </summary>
    public bool SupportsTwoPlots => Percentage.HasValue && Absolute.HasValue;
}
