/*
 * Holds a suggested shaft name with optional metrics. Only Shaft is required; every metric may be
 * null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

public sealed record PelviRaGetSuggestedShaftResult
{
    public required string Shaft { get; init; }

    /// <summary>
    /// JSON uses short names (SM, LS, PLS, PLT, VF, peakForce) in place of the C# property names,
    /// so serialized payloads must match these keys.
    /// </summary>
    [JsonPropertyName("SM")]
    public double? StaticMass { get; init; }

    [JsonPropertyName("LS")]
    public double? LateralSpeed { get; init; }

    [JsonPropertyName("PLS")]
    public double? PeakLateralSpeed { get; init; }

    [JsonPropertyName("PLT")]
    public double? PeakLateralTime { get; init; }

    [JsonPropertyName("VF")]
    public double? VerticalForce { get; init; }

    [JsonPropertyName("peakForce")]
    public double? PeakForce { get; init; }
}
