/*
 * Event arguments carrying the pressure pad device infos reported with a devices-changed
 * notification, set once at construction.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Collect.Interfaces
{
    public class DevicesChangedEventArgs : EventArgs
    {
        public readonly IEnumerable<PressurePadDeviceInfo> Devices;

        public DevicesChangedEventArgs(IEnumerable<PressurePadDeviceInfo> devices)
        {
            Devices = devices;
        }
    }
}
