/*
 * Carries one plate sample: device name, the six force and moment values, timestamp, sensor count
 * and optional extra float data.
 */
namespace MelraLin.Collect.AxioForce.Wrappers;

public readonly struct DataEvent
{
    public DataEvent(string deviceName, in ForceValues values, TimeSpan timestamp, int sensorCount = 1,
        float[]? internalData = null)
    {
        DeviceName = deviceName;
        Values = values;
        Timestamp = timestamp;
        SensorCount = sensorCount;
        InternalData = internalData;
    }

    public string DeviceName { get; }
    public ForceValues Values { get; }
    public TimeSpan Timestamp { get; }
    public int SensorCount { get; }
    public float[]? InternalData { get; }
}
