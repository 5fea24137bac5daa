/*
 * Builds a list, once, of every non-abstract class that derives directly or indirectly from
 * SensorPlateVersion in its assembly, creating each one through reflection with a parameterless
 * constructor. The oldest and newest version numbers are the minimum and maximum over that list.
 * Lookups by number return the first match, or null for a null, zero or unknown number, and the
 * throwing variant turns that null into an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Utils.Extensions;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public static class SensorPlateVersions
{
    /// <summary>
    /// IsSubclassOf also matches indirect subclasses, so dual and multi-force versions are
    /// included. CreateInstance calls each type's parameterless constructor while the static class
    /// initializes.
    /// </summary>
    public static List<ISensorPlateVersion> AllKnownVersions { get; } = typeof(SensorPlateVersion)
        .Assembly
        .GetTypes().Where(t => t.IsSubclassOf(typeof(SensorPlateVersion)) && !t.IsAbstract)
        .Select(Activator.CreateInstance)
        .Cast<ISensorPlateVersion>()
        .ToList();

    /// <summary>
    /// This relies on AllKnownVersions being initialized first, which the textual order within this
    /// static class ensures; an empty list would make Min and Max throw.
    /// </summary>
    public static readonly int OldestVersionNumber = AllKnownVersions.Min(v => v.Version);
    public static readonly int NewestVersionNumber = AllKnownVersions.Max(v => v.Version);

    public static int FallbackVersionNumber => 1;

    public static ISensorPlateVersion GetFromVersionNumber(int? version)
    {
        return TryGetFromVersionNumber(version)
               ?? throw new SensorPlateDoesNotExistException().AddVar(() => version);
    }

    /// <summary>
    /// Null and 0 both return null without searching. Otherwise the first version with a matching
    /// number is returned, or null if none matches, which GetFromVersionNumber turns into
    /// SensorPlateDoesNotExistException carrying the requested number.
    /// </summary>
    public static ISensorPlateVersion? TryGetFromVersionNumber(int? version)
    {
        return version is not (null or 0) ? AllKnownVersions.FirstOrDefault(v => v.Version == version) : null;
    }
}
