/*
 * Declares a description attribute with two flags, and a mutable value pair of a bookmark and a
 * stance sample.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;

/// <summary>
/// Usable on any target; the text becomes the inherited Description, and both flags default to
/// false.
/// </summary>
[AttributeUsage( AttributeTargets.All )]
public sealed class AnalysisResultTypeAttribute( string description, bool isDualPlateResult = false, bool disabled = false )
    : DescriptionAttribute( description )
{
    public bool IsDualPlateResult { get; } = isDualPlateResult;
    public bool Disabled { get; } = disabled;
}

public record struct PhaseStance( IBookmark Phase, IStanceSample Stance )
{
    public IBookmark Phase { get; set; } = Phase;
    public IStanceSample Stance { get; set; } = Stance;
}
