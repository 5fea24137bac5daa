using MelraLin.Collect.AxioForce.PInvoke;

namespace MelraLin.Collect.AxioForce.Wrappers;

/// <summary>
/// Copies the native device description into an immutable managed object.
/// </summary>
public sealed class DeviceInfo
{
    public DeviceInfo(DeviceInfoC deviceC)
    {
        Port = deviceC.Port;
        Id = deviceC.Id;
        Type = deviceC.Type;
        State = deviceC.State;
        SensorCount = deviceC.SensorCount;
    }

    public string Port { get; }
    public string Id { get; }
    public string Type { get; }
    public DeviceStateC State { get; }
    public int SensorCount { get; }
}

/// <summary>
/// Treats two descriptions as equal when all five fields match. A change in State alone makes them
/// differ.
/// </summary>
internal sealed class DeviceInfoEqualityComparer : IEqualityComparer<DeviceInfo>
{
    public static readonly DeviceInfoEqualityComparer Instance = new();

    public bool Equals(DeviceInfo? x, DeviceInfo? y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x is null || y is null)
        {
            return false;
        }


        return x.Port == y.Port &&
               x.Id == y.Id &&
               x.Type == y.Type &&
               x.State == y.State &&
               x.SensorCount == y.SensorCount;
    }

    /// <summary>
    /// Hashes the same five fields that Equals compares, so equal instances hash alike.
    /// </summary>
    public int GetHashCode(DeviceInfo obj) =>
        HashCode.Combine(obj.Port, obj.Id, obj.Type, obj.State, obj.SensorCount);
}
