/*
 * Value-type key that compares device settings field by field, so equal driver type, creation
 * flags, D3D12 preference and adapter choice map to the same DeviceWithPools. Equality, hashing
 * and both operators all go through the typed Equals.
 */
using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using MelraLin.Video.Core.GPU;

namespace MelraLin.Video.Filtering;

/// <summary>
/// Immutable cache key identifying a <see cref="DeviceWithPools"/> instance.
/// When <see cref="AdapterIdentity"/> is non-null the device is bound to a
/// specific adapter by LUID; when null the OS default adapter is used.
/// </summary>
public readonly struct DeviceWithPoolsKey : IEquatable<DeviceWithPoolsKey>
{
    public DeviceWithPoolsKey(
        DriverType driverType,
        DeviceCreationFlags flags,
        bool tryD3D12First,
        AdapterIdentity? adapterIdentity)
    {
        DriverType = driverType;
        Flags = flags;
        TryD3D12First = tryD3D12First;
        AdapterIdentity = adapterIdentity;
    }

    public DriverType DriverType { get; }
    public DeviceCreationFlags Flags { get; }
    public bool TryD3D12First { get; }
    public AdapterIdentity? AdapterIdentity { get; }

    public bool Equals(DeviceWithPoolsKey other)
    {
        if (DriverType != other.DriverType) return false;
        if (Flags != other.Flags) return false;
        if (TryD3D12First != other.TryD3D12First) return false;

        // A key for the default adapter never equals one bound to a specific adapter. Identities
        // are compared only when both keys carry one.
        if (AdapterIdentity.HasValue != other.AdapterIdentity.HasValue)
            return false;

        if (AdapterIdentity.HasValue)
        {
            if (!AdapterIdentity.Value.Equals(other.AdapterIdentity!.Value)) return false;
        }

        return true;
    }

    public override bool Equals(object? obj) => obj is DeviceWithPoolsKey other && Equals(other);

    /// <summary>
    /// The adapter contributes only its LUID, or 0 when none is set. A bound adapter whose LUID is
    /// 0 therefore hashes like the default adapter, but Equals still tells them apart.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(
            (int)DriverType,
            (int)Flags,
            TryD3D12First,
            AdapterIdentity?.Luid ?? 0L);

    public static bool operator ==(DeviceWithPoolsKey a, DeviceWithPoolsKey b) => a.Equals(b);
    public static bool operator !=(DeviceWithPoolsKey a, DeviceWithPoolsKey b) => !a.Equals(b);

    public override string ToString()
    {
        // The LUID is padded to 16 hex digits, so 0x1A prints as LUID=0x000000000000001A.
        var adapterPart = AdapterIdentity.HasValue
            ? $"LUID=0x{AdapterIdentity.Value.Luid:X16}"
            : "adapter=default";
        return $"{DriverType}/{Flags}/D3D12First={TryD3D12First}/{adapterPart}";
    }
}
