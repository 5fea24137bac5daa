using MelraLin.Collect.Core.PressurePad;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Links a sensor plate version to the device id string it belongs to.
/// </summary>
public class SensorPlateInfo
{
    /// <summary>
    /// Id of the device for this plate
    /// </summary>
    public string DeviceId { get; set; }
    /// <summary>
    /// Version number of the plate (copy from hardware)
    /// </summary>
    public int SensorPlateVersion { get; set; }

    public SensorPlateInfo(){}
    public SensorPlateInfo(int sensorPlateVersion, string deviceId)
    {
        SensorPlateVersion = sensorPlateVersion;
        DeviceId = deviceId;
    }

    public SensorPlateInfo(int sensorPlateVersion, PressurePadIdentifier pressurePadIdentifier)
    {
        SensorPlateVersion = sensorPlateVersion;
        // Only the identifier's Identifier string is stored, not the whole identifier.
        DeviceId = pressurePadIdentifier.Identifier;
    }
}
