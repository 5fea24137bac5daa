/*
 * Carries bookmarks, vertical force and x-axis velocity as aggregated data points. Every member is
 * nullable and init-only.
 */
using System.Diagnostics.CodeAnalysis;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

public sealed record PelviRaGetShaftRequest
{
    public BookmarkAggregation? Bookmarks { get; init; }

    public List<DataPointAggregation>? VerticalForce { get; init; }

    public List<DataPointAggregation>? XAxisVelocity { get; init; }
}
