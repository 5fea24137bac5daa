using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Interfaces.Hardware;

/// <summary>
/// The result of the sensor plate detection pipeline for a specific station,
/// including all evidence collected during evaluation. Callers can make
/// downstream decisions (applying the version, queuing the device, or showing
/// diagnostics) from this single value without re-running detection.
/// </summary>
/// <param name="TopCandidate">
/// The highest-scoring candidate, or null if there is none.
/// </param>
/// <param name="AlternativeDetections">
/// The remaining candidates that were not selected as the top candidate.
/// </param>
/// <param name="UnconsumedDevices">
/// Connected devices that did not claim a configured station.
/// </param>
/// <param name="IsAmbiguous">
/// True if multiple candidates qualified and no clear winner could be picked.
/// </param>
/// <param name="Reasoning">
/// Human-readable explanation of how the top candidate was selected.
/// </param>
public sealed record DetectionAssessment
{
    public DetectionCandidate? TopCandidate { get; init; }

    /// <summary>
    /// Defaults to an empty list rather than null, so readers can enumerate without a null check
    /// when an initializer omits it.
    /// </summary>
    public IReadOnlyList<DetectionCandidate> AlternativeDetections { get; init; } = Array.Empty<DetectionCandidate>();

    public IReadOnlyList<UnconsumedDevice> UnconsumedDevices { get; init; } = Array.Empty<UnconsumedDevice>();

    public bool IsAmbiguous { get; init; }

    /// <summary>
    /// Required, so every assessment carries an explanation; the factories fill in a default when
    /// the caller passes none.
    /// </summary>
    public required string Reasoning { get; init; }

    /// <summary>
    /// Convenience factory for the common "single match" case.
    /// </summary>
    public static DetectionAssessment SingleMatch(
        DetectionCandidate candidate,
        IReadOnlyList<UnconsumedDevice>? unconsumed = null,
        string? reasoning = null)
        => new()
        {
            TopCandidate = candidate,
            AlternativeDetections = Array.Empty<DetectionCandidate>(),
            UnconsumedDevices = unconsumed ?? Array.Empty<UnconsumedDevice>(),
            IsAmbiguous = false,
            Reasoning = reasoning ?? $"Single match: {candidate.Version.Name}",
        };

    /// <summary>
    /// Factory for ambiguous outcomes: candidates are ordered by consumed device
    /// count, the first becomes the top candidate and the rest alternatives.
    /// </summary>
    public static DetectionAssessment Ambiguous(
        IReadOnlyList<DetectionCandidate> candidates,
        IReadOnlyList<UnconsumedDevice>? unconsumed = null,
        string? reasoning = null)
    {
        // OrderByDescending is a stable sort, so candidates that consume the same number of
        // devices keep their input order and the earliest listed one becomes the top candidate.
        List<DetectionCandidate> ordered = candidates
            .OrderByDescending(c => c.ConsumedDeviceCount)
            .ToList();

        // An empty list still yields an ambiguous result with a null top candidate and no
        // alternatives, so IsAmbiguous alone does not guarantee that TopCandidate is set.
        return new()
        {
            TopCandidate = ordered.Count > 0 ? ordered[0] : null,
            AlternativeDetections = ordered.Count > 1
                ? ordered.Skip(1).ToList()
                : new List<DetectionCandidate>(),
            UnconsumedDevices = unconsumed ?? Array.Empty<UnconsumedDevice>(),
            IsAmbiguous = true,
            Reasoning = reasoning ?? $"Ambiguous: {ordered.Count} candidates",
        };
    }

    /// <summary>Factory for "no candidate met the requirements" results.</summary>
    public static DetectionAssessment NoMatch(
        IReadOnlyList<UnconsumedDevice>? unconsumed = null,
        string? reasoning = null)
        => new()
        {
            TopCandidate = null,
            AlternativeDetections = Array.Empty<DetectionCandidate>(),
            UnconsumedDevices = unconsumed ?? Array.Empty<UnconsumedDevice>(),
            IsAmbiguous = false,
            Reasoning = reasoning ?? "No matching version found",
        };

    /// <summary>Value equality that compares the candidate and device lists element by element.</summary>
    public bool Equals(DetectionAssessment? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Record equality would compare the list properties by reference, so two assessments built
        // from equal but separate lists would differ; SequenceEqual compares them element by
        // element and in order.
        return Equals(TopCandidate, other.TopCandidate)
            && IsAmbiguous == other.IsAmbiguous
            && Reasoning == other.Reasoning
            && AlternativeDetections.SequenceEqual(other.AlternativeDetections)
            && UnconsumedDevices.SequenceEqual(other.UnconsumedDevices);
    }

    /// <summary>
    /// Must stay consistent with Equals: every field compared there is hashed here, with the lists
    /// hashed element by element in order, so equal assessments always hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(TopCandidate);
        hash.Add(IsAmbiguous);
        hash.Add(Reasoning);
        // Order matters: the same alternatives in a different order give a different hash, which
        // matches SequenceEqual treating them as unequal.
        foreach (DetectionCandidate candidate in AlternativeDetections)
        {
            hash.Add(candidate);
        }

        foreach (UnconsumedDevice device in UnconsumedDevices)
        {
            hash.Add(device);
        }

        return hash.ToHashCode();
    }
}
