/*
 * Holds one force reading: an optional timestamp and optional force components along three axes.
 */
using System.Diagnostics.CodeAnalysis;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

public sealed record ForceDataSample
{
    public TimeSpan? Time { get; init; }

    public double? Fx { get; init; }

    public double? Fy { get; init; }

    public double? Fz { get; init; }
    
}
