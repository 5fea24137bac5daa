/*
 * Read-only health snapshot of a mobile device: name, battery, storage, round trip, thermal state,
 * throttling.
 */
namespace TelnoRen.Model.Interfaces.Capture;

public interface IMobileDeviceHealth
{
    string DeviceName { get; }

    double BatteryLevel { get; }

    long StorageRemaining { get; }

    long RoundTripMs { get; }

    string ThermalState { get; }

    bool IsThrottled { get; }
}
