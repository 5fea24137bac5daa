using System.Collections.Generic;
using TelnoRen.Model.Interfaces.Types;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;

/// <summary>
/// Read-only view over a list of <see cref="AngularMomentumViewSample"/> records.
/// </summary>
public sealed class AngularMomentumView
{
    /// <summary>
    /// The input is copied into a new list, so later changes to the caller's sequence do not reach
    /// the view. A null input gives an empty view.
    /// </summary>
    public AngularMomentumView(IEnumerable<AngularMomentumViewSample>? samples = null) => 
        Samples = (samples?.ToList() ?? []).AsReadOnly();

    /// <summary>
    /// One shared empty instance; it can be shared because Samples cannot be changed through the
    /// view.
    /// </summary>
    public static AngularMomentumView Empty { get; } = new();

    /// <summary>
    /// All per-frame samples keyed to the swing timebase.
    /// </summary>
    public IReadOnlyList<AngularMomentumViewSample> Samples { get; }
}
