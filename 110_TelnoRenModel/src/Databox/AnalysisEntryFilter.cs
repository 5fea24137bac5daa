/*
 * Decides which analysis entries to offer, based on the force and pressure data a take has and its
 * device versions. AnalysisEntryMetaInfo holds these facts, built from explicit values or from an
 * ITakeAnalysis, and both public filters read it. A null meta info passes every entry through.
 * FilterOnAvailableData keeps or drops non-experimental entries marked force-only, pressure-only
 * or force-or-pressure. FilterOnDevice compares each entry's allowed plate and pad version types
 * with the take's versions.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Video.Core;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Databox;

public static class AnalysisEntryFilter
{
    /// <summary>
    /// Returns the input itself when there is no meta info, so no Union or Except runs.
    /// </summary>
    public static IEnumerable<AnalysisEntryAttribute> FilterOnAvailableData(
        IEnumerable<AnalysisEntryAttribute> initialDataboxes,
        AnalysisEntryMetaInfo? analysisEntryMetainfo)
    {
        if (analysisEntryMetainfo == null)
        {
            return initialDataboxes;
        }

        return FilterOnAvailableData(
            initialDataboxes,
            analysisEntryMetainfo.HasForceData,
            analysisEntryMetainfo.HasPressureData);
    }

    /// <summary>
    /// This is a lazy iterator, so nothing is checked until the result is enumerated, and each
    /// enumeration checks again.
    /// </summary>
    public static IEnumerable<AnalysisEntryAttribute> FilterOnDevice(IEnumerable<AnalysisEntryAttribute> analysisEntries, AnalysisEntryMetaInfo? metaInfo)
    {
        if (metaInfo == null)
        {
            foreach (var entry in analysisEntries)
            {
                yield return entry;
            }

            yield break;
        }

        foreach (AnalysisEntryAttribute entry in analysisEntries)
        {
            // An entry marked HideWhenForceData is dropped whenever the take has force data,
            // whatever its device lists say.
            if (entry.HideWhenForceData && metaInfo.HasForceData)
            {
                continue;
            }

            // An entry with no device restrictions always passes, even when the take has no plate
            // or pad.
            if (entry.AllowedForcePlates.Length == 0 && entry.AllowedPressurePads.Length == 0)
            {
                yield return entry;
                continue;
            }

            // True only when a plate is present and either the entry lists no plates or it lists
            // the plate version's exact runtime type. A subclass of a listed type does not match.
            var allowsForce = metaInfo.ForceplateVersion != null &&
                              (entry.AllowedForcePlates.Length == 0 ||
                               entry.AllowedForcePlates.Contains(metaInfo.ForceplateVersion!.GetType()));

            var allowsPressure = metaInfo.PressurePadVersion != null &&
                                 (entry.AllowedPressurePads.Length == 0 ||
                                  entry.AllowedPressurePads.Contains(metaInfo.PressurePadVersion!.GetType()));

            var forcePlateExistsAndAllowed = metaInfo.ForceplateVersion != null && allowsForce;
            var pressurePadExistsAndAllowed = metaInfo.PressurePadVersion != null && allowsPressure;

            // An entry passes when at least one device is present and every present device is
            // allowed. For example, an entry that lists only plate type A passes for plate A
            // alone, or for plate A with any pad, since its pad list is empty. It fails for plate
            // B, and it fails when there is no device.
            if ((metaInfo.ForceplateVersion == null && pressurePadExistsAndAllowed) ||
                (metaInfo.PressurePadVersion == null && forcePlateExistsAndAllowed) ||
                (pressurePadExistsAndAllowed && forcePlateExistsAndAllowed))
            {
                yield return entry;
            }
        }
    }

    /// <summary>
    /// The subsets are drawn from the initial list, so Union adds nothing new; Except removes
    /// entries whose data is missing. Both are set operations, so duplicates collapse and
    /// membership follows the attribute's equality. Experimental entries belong to no subset and
    /// are never removed here.
    /// </summary>
    private static IEnumerable<AnalysisEntryAttribute> FilterOnAvailableData(
        IEnumerable<AnalysisEntryAttribute> initialDataboxes,
        bool hasForceData,
        bool hasPressureData)
    {
        IEnumerable<AnalysisEntryAttribute> filteredDataboxes = initialDataboxes;

        var forceOnlyDataboxes = GetForceOnly(initialDataboxes);
        var pressureOnlyDataboxes = GetPressureOnly(initialDataboxes);
        var forceOrPressureDataboxes = GetForceOrPressure(initialDataboxes);

        if (hasForceData)
        {
            filteredDataboxes = filteredDataboxes.Union(forceOnlyDataboxes);
        }
        else
        {
            filteredDataboxes = filteredDataboxes.Except(forceOnlyDataboxes);
        }

        if (hasPressureData)
        {
            filteredDataboxes = filteredDataboxes.Union(pressureOnlyDataboxes);
        }
        else
        {
            filteredDataboxes = filteredDataboxes.Except(pressureOnlyDataboxes);
        }

        // Force-or-pressure entries are removed only when the take has neither kind of data.
        if (hasPressureData || hasForceData)
        {
            filteredDataboxes = filteredDataboxes.Union(forceOrPressureDataboxes);
        }
        else
        {
            filteredDataboxes = filteredDataboxes.Except(forceOrPressureDataboxes);
        }

        return filteredDataboxes;
    }

    private static IEnumerable<AnalysisEntryAttribute> GetForceOnly(IEnumerable<AnalysisEntryAttribute> analysisEntries)
    {
        return analysisEntries.Where(s => s.UsesOnlyForceData && s.IsExperimental == false);
    }

    private static IEnumerable<AnalysisEntryAttribute> GetForceOrPressure(IEnumerable<AnalysisEntryAttribute> analysisEntries)
    {
        return analysisEntries.Where(s => s.UsesPressureOrForceData && s.IsExperimental == false);
    }

    private static IEnumerable<AnalysisEntryAttribute> GetPressureOnly(IEnumerable<AnalysisEntryAttribute> analysisEntries)
    {
        return analysisEntries.Where(s => s.UsesOnlyPressureData && s.IsExperimental == false);
    }
}

/// <summary>
/// Equality compares all four properties, and the version objects use their own Equals. GetHashCode
/// combines the same four properties, so equal instances hash alike.
/// </summary>
public sealed class AnalysisEntryMetaInfo : IEquatable<AnalysisEntryMetaInfo>
{
    public AnalysisEntryMetaInfo(PressurePadVersion? pressurePadVersion, IForcePlateVersion? forcePlateVersion, bool hasPressureData, bool hasForceData)
    {
        PressurePadVersion = pressurePadVersion;
        ForceplateVersion = forcePlateVersion;
        HasPressureData = hasPressureData;
        HasForceData = hasForceData;
    }

    /// <summary>
    /// When DataView.SensorPlateVersion is null, both versions are null, while the Has…Data flags
    /// still come from the analysis.
    /// </summary>
    public AnalysisEntryMetaInfo(ITakeAnalysis takeAnalysis)
    {
        PressurePadVersion = takeAnalysis.DataView.SensorPlateVersion?.PressurePad;
        ForceplateVersion = takeAnalysis.DataView.SensorPlateVersion?.ForcePlate;
        HasPressureData = takeAnalysis.HasPressureData();
        HasForceData = takeAnalysis.HasForceData();
    }

    public IForcePlateVersion? ForceplateVersion { get; }

    public bool HasForceData { get; }

    public bool HasPressureData { get; }

    public PressurePadVersion? PressurePadVersion { get; }

    public bool Equals(AnalysisEntryMetaInfo? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Equals(ForceplateVersion, other.ForceplateVersion)
               && HasForceData == other.HasForceData
               && HasPressureData == other.HasPressureData
               && Equals(PressurePadVersion, other.PressurePadVersion);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requires the exact same runtime type before comparing fields.
        if (obj.GetType() != GetType()) return false;
        return Equals((AnalysisEntryMetaInfo)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(ForceplateVersion, HasForceData, HasPressureData, PressurePadVersion);
    }
}
