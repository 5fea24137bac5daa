/*
 * Describes a combined plate built from a sensor plate version plus collections of pressure pads
 * and force plates, all required to be non-null. Its name comes from the version, and warnings
 * collect in a private list. Equality compares the version and both collections element by
 * element, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Utils;

namespace TelnoRen.Model.Interfaces;

public sealed class SensorPlateDeviceMultiPlate : ISensorPlateDevice, IEquatable<SensorPlateDeviceMultiPlate>
{
    private readonly List<Warning> _warnings = new List<Warning>();

    public SensorPlateDeviceMultiPlate(
        ISensorPlateVersion sensorPlateVersion,
        IReadOnlyCollection<SensorPlateDevicePressurePad> pressurePads,
        IReadOnlyCollection<SensorPlateDeviceForcePlate> forcePlates)
    {
        // Null arguments are rejected here, so later members can dereference all three without
        // checks, while empty collections are accepted.
        SensorPlateVersion = sensorPlateVersion
                             ?? throw new ArgumentNullException(nameof(sensorPlateVersion));
        PressurePads = pressurePads
                       ?? throw new ArgumentNullException(nameof(pressurePads));
        ForcePlates = forcePlates
                      ?? throw new ArgumentNullException(nameof(forcePlates));
    }

    /// <summary>
    /// Lists the version and then each pad and plate using their own ToString, joined with commas.
    /// </summary>
    public override string ToString() =>
        $"{nameof(SensorPlateDeviceMultiPlate)}: {SensorPlateVersion}, {string.Join(", ", PressurePads)}, {string.Join(", ", ForcePlates)}";

    public IReadOnlyCollection<SensorPlateDeviceForcePlate> ForcePlates { get; }
    public IReadOnlyCollection<SensorPlateDevicePressurePad> PressurePads { get; }

    public ISensorPlateVersion SensorPlateVersion { get; }

    public bool Equals(ISensorPlateDevice? other) =>
        other is SensorPlateDeviceMultiPlate otherAsMultiPlate
            && Equals(otherAsMultiPlate);

    public string GetName() => SensorPlateVersion.Name;

    public IReadOnlyCollection<Warning> Warnings => _warnings;

    public void AddWarning(
        string text,
        WarningTypeEnum type,
        bool critical = false
    ) => _warnings.Add(new Warning(text, type, critical));

    public bool Equals(SensorPlateDeviceMultiPlate? other)
    {
        if (other == null)
            return false;
        if (ReferenceEquals(this, other))
            return true;

        // SequenceEqual is order-sensitive, so the same pads in a different order make two
        // multi-plates unequal. Warnings take no part in the comparison.
        return SensorPlateVersion.Equals(other.SensorPlateVersion)
               && PressurePads.SequenceEqual(other.PressurePads)
               && ForcePlates.SequenceEqual(other.ForcePlates);
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        if (obj.GetType() != GetType())
            return false;
        return Equals((SensorPlateDeviceMultiPlate)obj);
    }

    /// <summary>
    /// Combines the version hash with aggregate hashes of both collections, multiplying by 397 and
    /// XORing at each step. Warnings are left out, as in Equals.
    /// </summary>
    public override int GetHashCode() =>
        (((SensorPlateVersion.GetHashCode() * 397)
            ^ PressurePads.GetHashCodeAggregate(17)) * 397)
        ^ ForcePlates.GetHashCodeAggregate(17);
}
