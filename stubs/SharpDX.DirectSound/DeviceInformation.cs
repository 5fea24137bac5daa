// Stand-in for SharpDX.DirectSound: the description of a DirectSound device, as GetDevices lists it.
using System;

namespace SharpDX.DirectSound
{
    public class DeviceInformation
    {
        public DeviceInformation(Guid driverGuid, string description)
        {
            DriverGuid = driverGuid;
            Description = description;
        }

        public Guid DriverGuid { get; }

        public string Description { get; }
    }
}
