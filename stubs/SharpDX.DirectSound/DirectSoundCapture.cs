// Stand-in for SharpDX.DirectSound: the DirectSound capture device. There is no DirectSound here, so no capture device
// is found and opening one fails as DirectSound does for a missing driver.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectSound
{
    public class DirectSoundCapture : IDisposable
    {
        /// <summary>DSERR_NODRIVER: no sound driver is available for the device.</summary>
        private const int NoDriver = unchecked((int)0x88780078);

        public DirectSoundCapture(Guid driverGuid)
        {
            throw new SharpDXException(new Result(NoDriver), $"No DirectSound capture device {driverGuid}.");
        }

        /// <summary>The capture devices of the system: none.</summary>
        public static List<DeviceInformation> GetDevices()
        {
            return new List<DeviceInformation>();
        }

        public void Dispose()
        {
        }
    }
}
