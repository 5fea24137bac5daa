// Stand-in for the BrisaVo SDK (pressure-mat device SDK): a device found on a port.
// No device is found here, so none is ever made by the SDK.
namespace BrisaVo.SDK.Devices
{
    public class DeviceLocation
    {
        public string Port { get; set; }

        public string FirmwareVersion { get; set; }

        public SerialNumber SerialNumber { get; set; }

        public int ProductId { get; set; }
    }
}
