/*
 * Sealed exception type that only passes a caller-supplied message to the base Exception.
 */
namespace TelnoRen.Model.Hardware;

public sealed class DeviceLayoutDeviceDetectionException(string message)
    : Exception(message)
{
}
