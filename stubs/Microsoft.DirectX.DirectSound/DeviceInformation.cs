// Stand-in for Managed DirectX 1.1 DirectSound (Microsoft.DirectX.DirectSound.dll): the description of a capture device.
using System;

namespace Microsoft.DirectX.DirectSound
{
    public struct DeviceInformation
    {
        public Guid DriverGuid { get; set; }

        public string Description { get; set; }
    }
}
