// Stand-in for the BrisaVo SDK (pressure-mat device SDK): what a port check reports of a device.
namespace BrisaVo.SDK.Api
{
    public interface IDeviceInfo
    {
        string FirmwareVersion { get; }

        string SerialNumber { get; }
    }
}
