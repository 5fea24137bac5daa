/*
 * Collects torque views for a take in one of three ways. One form builds a view per force plate
 * followed by a final one for the combined plate, another builds a single view from one plate plus
 * center-of-pressure analysis, and Empty holds no views.
 */
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis;

public sealed class TorquePersonZAnalysis : ITorquePersonZAnalysis
{
    public IReadOnlyList<ITorquePersonView> Views { get; }

    /// <summary>
    /// Each access creates a new instance with its own empty list.
    /// </summary>
    public static ITorquePersonZAnalysis Empty => new TorquePersonZAnalysis();

    public TorquePersonZAnalysis(
        ICombinedForcePlateView combinedForcePlateView,
        IReadOnlyList<IForcePlateView> forcePlateViews)
    {
        Views = forcePlateViews
            .Select(v => new TorquePersonView(v))
            .Append(new TorquePersonView(combinedForcePlateView))
            .ToList<ITorquePersonView>()
            .AsReadOnly();
    }

    public TorquePersonZAnalysis(
        IForcePlateView forcePlateView,
        ICenterOfPressureAnalysis copView)
    {
        Views = new List<ITorquePersonView>
            {
                new TorquePersonView(forcePlateView, copView)
            }
            .AsReadOnly();
    }

    private TorquePersonZAnalysis()
    {
        Views = new List<ITorquePersonView>();
    }
}
