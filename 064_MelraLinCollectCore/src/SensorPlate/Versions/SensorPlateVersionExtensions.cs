/*
 * Extension methods that derive plate counts and layout GUIDs from any ISensorPlateVersion.
 * Versions that implement the multi-force, layout or pressure interfaces supply their own lists
 * and GUIDs. For the rest, a GUID is built from the MD5 hash of the layout seed (or Name), with
 * "fp" or "pp" appended so force and pressure ids differ. GetPlatePosition classifies a dual-plate
 * gap as Narrow, Wide or Custom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Crypto;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public static class SensorPlateVersionExtensions
{
    /// <summary>
    /// Multi-force versions count their descriptors, so three descriptors give 3. Any other version
    /// counts 1 when ForcePlate is set and 0 otherwise.
    /// </summary>
    public static int GetNumForcePlates(this ISensorPlateVersion sensorPlateVersion)
    {
        if (sensorPlateVersion is IMultiForceSensorPlateVersion multiForce)
        {
            return multiForce.ForcePlates.Count;
        }

        return sensorPlateVersion.ForcePlate is not null ? 1 : 0;
    }

    public static int GetNumPressurePads(this ISensorPlateVersion sensorPlateVersion)
    {
        return sensorPlateVersion.PressurePad is not null ? 1 : 0;
    }

    /// <summary>
    /// This is true only when a pressure pad exists and no force plate is present by either route;
    /// the count check also catches multi-force versions that list descriptors.
    /// </summary>
    public static bool IsPressurePadOnly(this ISensorPlateVersion sensorPlateVersion)
    {
        return sensorPlateVersion.PressurePad is not null
            && sensorPlateVersion.ForcePlate is null
            && sensorPlateVersion.GetNumForcePlates() == 0;
    }


    /// <summary>
    /// Without ISensorPlateWithLayout, the single Default layout hashes the seed with no suffix, so
    /// its GUID differs from the fp and pp ids built from the same seed.
    /// </summary>
    public static List<DeviceLayoutWithName> GetDeviceLayoutIds(this ISensorPlateVersion sensorPlateVersion)
    {
        if (sensorPlateVersion is ISensorPlateWithLayout sensorPlateWithLayout)
        {
            return sensorPlateWithLayout.LayoutDeviceIds.ToList();
        }

        return new List<DeviceLayoutWithName>()
        {
            new("Default", new Guid(MD5Hash.FromString(HashSeed(sensorPlateVersion))))
        };
    }

    public static IReadOnlyList<Guid> GetForcePlateLayoutPositionIds(this ISensorPlateVersion sensorPlateVersion)
    {
        if (sensorPlateVersion is IMultiForceSensorPlateVersion multiForce)
        {
            return multiForce.ForcePlates.Select(p => p.LayoutDeviceId).ToList();
        }

        // Single-plate versions: device ID = MD5(seed + "fp"), distinct from the ID of the associated
        // pressure pad (which appends "pp").
        return sensorPlateVersion.ForcePlate is not null
            ? [sensorPlateVersion.GetDeviceLayoutIdForForceDevice()]
            : Array.Empty<Guid>();
    }

    /// <summary>
    /// The null check runs first, so a version with no PressurePad returns an empty list even if it
    /// implements ISensorPlateWithPressure.
    /// </summary>
    public static IReadOnlyList<Guid> GetPressurePadLayoutPositionIds(this ISensorPlateVersion sensorPlateVersion)
    {
        if (sensorPlateVersion.PressurePad is null)
        {
            return Array.Empty<Guid>();
        }

        if (sensorPlateVersion is ISensorPlateWithPressure sensorPlateWithPressure)
        {
            return [sensorPlateWithPressure.LayoutPressurePadId];
        }

        return [sensorPlateVersion.GetDeviceLayoutIdForPressureDevice()];
    }

    public static Guid GetDeviceLayoutIdForPressureDevice(this ISensorPlateVersion sensorPlateVersion)
        => new(MD5Hash.FromString(HashSeed(sensorPlateVersion) + "pp"));

    public static Guid GetDeviceLayoutIdForForceDevice(this ISensorPlateVersion sensorPlateVersion)
        => new(MD5Hash.FromString(HashSeed(sensorPlateVersion) + "fp"));

    /// <summary>
    /// A non-null LayoutIdSeed takes precedence over Name, so changing the seed, or the name when
    /// there is no seed, changes every hashed id.
    /// </summary>
    private static string HashSeed(ISensorPlateVersion sensorPlateVersion) =>
        sensorPlateVersion.LayoutIdSeed ?? sensorPlateVersion.Name;

    /// <summary>
    /// A null or zero gap gives Narrow. A numeric Value equal to MaximumGap's gives Wide, for
    /// example 22 against a 22 cm maximum, and any other value such as 10 gives Custom. Only the
    /// numeric parts are compared, not the units.
    /// </summary>
    public static SensorPlatesPositionEnum GetPlatePosition(this IDualSensorWithCustomGap sensorWithCustomGap,
        Length? gap)
    {
        if (gap is null || gap.Value.Value == 0)
        {
            return SensorPlatesPositionEnum.Narrow;
        }

        if (gap.Value.Value.Equals(sensorWithCustomGap.MaximumGap.Value))
        {
            return SensorPlatesPositionEnum.Wide;
        }

        return SensorPlatesPositionEnum.Custom;
    }
}
