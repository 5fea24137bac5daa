/*
 * A device layout identified by a Guid, with an optional name. Equality and hashing use only the
 * ID, so values that differ only by name are equal, and a bare Guid also compares equal.
 */
using System;

namespace MelraLin.Collect.Core.SensorPlate;

public readonly record struct DeviceLayoutWithName(string? Name, Guid ID) : IEquatable<Guid>
{
    /// <summary>
    /// Builds a layout with no name.
    /// </summary>
    public DeviceLayoutWithName(Guid deviceLayoutId) : this(null, deviceLayoutId)
    {
        ID = deviceLayoutId;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(ID);
    }

    public bool Equals(Guid other)
    {
        return other.Equals(ID);
    }

    public bool Equals(Guid? other)
    {
        return other.HasValue && other.Value == ID;
    }

    public bool Equals(DeviceLayoutWithName other)
    {
        return other.ID == ID;
    }
}
