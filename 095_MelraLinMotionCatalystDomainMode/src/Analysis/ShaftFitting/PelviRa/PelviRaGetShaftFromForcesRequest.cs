using System.Diagnostics.CodeAnalysis;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

/// <summary>
/// Request built from raw force samples plus body weight, unlike PelviRaGetShaftRequest, which
/// takes vertical force as aggregated data points.
/// </summary>
public sealed record PelviRaGetShaftFromForcesRequest
{
    public BookmarkAggregation? Bookmarks { get; init; }

    public double? BodyWeightNewton { get; init; }

    public List<ForceDataSample>? VerticalForce { get; init; }

    public List<DataPointAggregation>? XAxisVelocity { get; init; }
}
