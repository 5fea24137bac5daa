/*
 * Describes a single force plate by its identifier, optionally with a force plate version, and
 * collects warnings added to it. Equality and hash code use the identifier alone, so the version
 * and warnings never affect comparisons.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Utils;

namespace TelnoRen.Model.Interfaces;

public sealed class SensorPlateDeviceForcePlate : ISensorPlateDevice, IEquatable<SensorPlateDeviceForcePlate>
{
    /// <summary>
    /// Mutable list behind the read-only Warnings view: AddWarning appends to it and nothing here
    /// removes entries.
    /// </summary>
    private readonly List<Warning> _warnings = new List<Warning>();

    public SensorPlateDeviceForcePlate(ForcePlateIdentifier id) =>
        Identifier = id;

    public SensorPlateDeviceForcePlate(ForcePlateIdentifier id, IForcePlateVersion forcePlateVersion)
    {
        Identifier = id;
        ForcePlateVersion = forcePlateVersion;
    }

    public override string ToString() =>
        $"{nameof(SensorPlateDeviceForcePlate)}: {Identifier}";

    public ForcePlateIdentifier Identifier { get; }

    public IForcePlateVersion? ForcePlateVersion { get; }

    /// <summary>
    /// Only another force plate can be equal, so any other ISensorPlateDevice, or null, gives
    /// false.
    /// </summary>
    public bool Equals(ISensorPlateDevice? other) =>
        other is SensorPlateDeviceForcePlate otherAsForcePlate
            && Equals(otherAsForcePlate);

    public string GetName() => "Force plate";

    public IReadOnlyCollection<Warning> Warnings => _warnings;

    public void AddWarning(
        string text,
        WarningTypeEnum type,
        bool critical = false
    ) => _warnings.Add(new Warning(text, type, critical));

    public bool Equals(SensorPlateDeviceForcePlate? other)
    {
        if (other == null)
            return false;
        if (ReferenceEquals(this, other))
            return true;

        return Equals(Identifier, other.Identifier);
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        // Requires the exact runtime type, and since the class is sealed this only rejects
        // unrelated types.
        if (obj.GetType() != GetType())
            return false;
        return Equals((SensorPlateDeviceForcePlate)obj);
    }

    /// <summary>
    /// Hashes the identifier to match the identifier-only Equals, and a null identifier hashes to
    /// 0.
    /// </summary>
    public override int GetHashCode() =>
        Identifier != null
            ? Identifier.GetHashCode()
            : 0;
}
