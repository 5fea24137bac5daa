/*
 * Carries the optional inputs for a suggested-shaft request: swing bookmark times and two time
 * series, all nullable and set only at initialization.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

public sealed record PelviRaGetSuggestedShaftRequest
{
    public BookmarkAggregation? Bookmarks { get; init; }

    /// <summary>
    /// Each series holds time/value points, and a point's time or value may itself be null.
    /// </summary>
    public List<DataPointAggregation>? VerticalForce { get; init; }
    public List<DataPointAggregation>? XAxisVelocity { get; init; }

    public sealed record BookmarkAggregation
    {
        public TimeSpan? StartOfTakeAway { get; init; }
        public TimeSpan? TopOfSwing { get; init; }
        public TimeSpan? Impact { get; init; }
    }

    public sealed record DataPointAggregation
    {
        public TimeSpan? Time { get; init; }
        public double? Value { get; init; }
    }
}
