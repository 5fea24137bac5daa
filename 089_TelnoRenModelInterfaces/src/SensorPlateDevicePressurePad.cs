/*
 * Describes a pressure pad by its identifier and collects warnings added to it; the class is
 * unsealed and has a versioned subclass.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using System;
using MelraLin.MotionCatalyst.DomainModel.Utils;

namespace TelnoRen.Model.Interfaces;

public class SensorPlateDevicePressurePad : ISensorPlateDevice, IEquatable<SensorPlateDevicePressurePad>
{
    private readonly List<Warning> _warnings = new List<Warning>();
    
    public SensorPlateDevicePressurePad(PressurePadIdentifier id) =>
        Identifier = id;

    public override string ToString() =>
        $"{nameof(SensorPlateDevicePressurePad)}: {Identifier}";

    public PressurePadIdentifier Identifier { get; }

    public bool Equals(ISensorPlateDevice? other) =>
        other is SensorPlateDevicePressurePad otherAsPressurePad
            && Equals(otherAsPressurePad);

    public string GetName() => "Pressure pad";

    /// <summary>
    /// This public Warnings is a separate, always-empty string collection. Warnings added through
    /// AddWarning are visible only through the ISensorPlateDevice.Warnings implementation below.
    /// </summary>
    public IReadOnlyCollection<string> Warnings { get; } = Array.Empty<string>();

    IReadOnlyCollection<Warning> ISensorPlateDevice.Warnings => _warnings;
    
    public void AddWarning(
        string text,
        WarningTypeEnum type,
        bool critical = false
    ) => _warnings.Add(new Warning(text, type, critical));

    /// <summary>
    /// Compares identifiers only, so a versioned subclass instance equals a plain pad with the same
    /// identifier through this overload and through Equals(ISensorPlateDevice).
    /// </summary>
    public bool Equals(SensorPlateDevicePressurePad? other)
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
        // Unlike the typed overload, this requires the same runtime type, so a plain pad and a
        // versioned pad are unequal here.
        if (obj.GetType() != GetType())
            return false;
        return Equals((SensorPlateDevicePressurePad)obj);
    }

    public override int GetHashCode() =>
        Identifier != null
            ? Identifier.GetHashCode()
            : 0;
}
