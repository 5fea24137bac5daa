// Stand-in for the BrisaVo SDK (pressure-mat device SDK): searches ports for devices.
using System.Collections.Generic;
using BrisaVo.SDK.Devices;

namespace BrisaVo.SDK.Api
{
    public interface IDevicePortFinder
    {
        IEnumerable<DeviceLocation> Find();

        DeviceLocation CheckPort(string portName);
    }

    public interface IDevicePortFinderFactory
    {
        IDevicePortFinder Create(bool network);
    }
}
