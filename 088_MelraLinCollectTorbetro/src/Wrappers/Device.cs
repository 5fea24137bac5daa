/*
 * Wraps a force-plate device record, either an SDK DeviceInfo or bare serial number, channel names
 * and sampling frequency, and copies its identity fields once at construction. Equality and
 * hashing for both the wrapper and raw SDK records use the same rule: serial number, channel names
 * in order, and sampling frequency. The wrapper uses the DeviceInfo comparer to diff its device
 * list. Dispose releases the wrapped SDK record at most once.
 */
using TelroDex;
using MelraLin.Utils.Extensions;
using System.Collections.Generic;
using static UnitsNet.NumberExtensions.NumberToLength.NumberToLengthExtensions;

namespace MelraLin.Collect.Torbetro.Wrappers;

public sealed class Device : IDisposable, IEquatable<Device>
{
    public static readonly IEqualityComparer<Device> EqualityComparer = new DeviceEquatable();
    public static readonly IEqualityComparer<DeviceInfo> EqualityComparerDeviceInfo = new DeviceInfoEquatable();

    private readonly DeviceInfo? _device;
    private bool _isDisposed;

    public Device(DeviceInfo device)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));

        SerialNumber = device.SerialNumber;
        ChannelNames = device.ChannelNames;
        SamplingFreq = device.SamplingFreq;
        ModelNumber = device.ModelNumber;

        var deviceDimensions = device.Dimensions;
        // Height and width are read as millimetres and stored in height-then-width order.
        Dimensions = new(deviceDimensions.Height.Millimeters(), deviceDimensions.Width.Millimeters());
    }

    /// <summary>
    /// With no SDK record, ModelNumber and Dimensions stay default and Dispose has nothing to
    /// release.
    /// </summary>
    public Device(string serialNumber, string[] channelNames, int samplingFreq)
    {
        _device = null;

        SerialNumber = serialNumber;
        ChannelNames = channelNames;
        SamplingFreq = samplingFreq;
    }

    public string[] ChannelNames { get; }
    public int SamplingFreq { get; }
    public string SerialNumber { get; }
    public string ModelNumber { get; }
    public MotionCatalyst.DomainModel.Types.Length2d Dimensions { get; }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        // The finally block marks the object disposed even if the SDK dispose throws, so a second
        // call returns early.
        try
        {
            _device?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Anything that is not a Device becomes null here, which the comparer treats as unequal.
    /// </summary>
    public override bool Equals(object? other) => EqualityComparer.Equals(this, other as Device);

    public bool Equals(Device? other) => EqualityComparer.Equals(this, other);

    public override int GetHashCode() => EqualityComparer.GetHashCode(this);
}

internal sealed class DeviceEquatable : IEqualityComparer<Device>
{
    public bool Equals(Device? x, Device? y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x is null)
            return false;

        if (y is null)
            return false;

        // The channel comparison is order-sensitive: ["Fx","Fy"] does not match ["Fy","Fx"].
        return string.Equals(x.SerialNumber, y.SerialNumber) &&
               x.ChannelNames.SequenceEqual(y.ChannelNames) &&
               x.SamplingFreq == y.SamplingFreq;
    }

    public int GetHashCode(Device x)
    {
        unchecked
        {
            // The hash combines the same three fields as Equals, so equal devices hash alike. The
            // unchecked block lets multiplication by 397 wrap on overflow.
            var hashCode = x.SerialNumber != null ? x.SerialNumber.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ (x.ChannelNames != null ? x.ChannelNames.GetHashCodeAggregate() : 0);
            hashCode = (hashCode * 397) ^ x.SamplingFreq;
            return hashCode;
        }
    }
}

internal sealed class DeviceInfoEquatable : IEqualityComparer<DeviceInfo>
{
    public bool Equals(DeviceInfo? x, DeviceInfo? y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x is null)
            return false;

        if (y is null)
            return false;

        // The rule here mirrors DeviceEquatable, so wrapped and raw records agree on identity.
        return string.Equals(x.SerialNumber, y.SerialNumber) &&
               x.ChannelNames.SequenceEqual(y.ChannelNames) &&
               x.SamplingFreq == y.SamplingFreq;
    }

    public int GetHashCode(DeviceInfo x)
    {
        unchecked
        {
            var hashCode = x.SerialNumber != null ? x.SerialNumber.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ (x.ChannelNames != null ? x.ChannelNames.GetHashCodeAggregate() : 0);
            hashCode = (hashCode * 397) ^ x.SamplingFreq;
            return hashCode;
        }
    }
}
