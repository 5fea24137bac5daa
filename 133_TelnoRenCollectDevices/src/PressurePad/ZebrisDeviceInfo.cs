/*
 * Pairs a Zebris device with its matrix input index and device id. The constructor requires a
 * concrete ZebrisDevice but stores it as IPressurePadDevice, and only IsDeviceAvailable can change
 * afterward.
 */
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Collect.Devices.PressurePad
{
    public class ZebrisDeviceInfo
    {
        public readonly int MatrixInputIndex;
        public readonly string DeviceId;
        public readonly IPressurePadDevice Device;

        public ZebrisDeviceInfo(int matrixInputIndex, string deviceId, Zebris.ZebrisDevice device, bool isDeviceAvailable)
        {
            MatrixInputIndex = matrixInputIndex;
            DeviceId = deviceId;
            Device = device;
            IsDeviceAvailable = isDeviceAvailable;
        }

        public bool IsDeviceAvailable { get; set; }
    }
}
