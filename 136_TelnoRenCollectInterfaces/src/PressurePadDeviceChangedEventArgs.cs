/*
 * Event arguments carrying a single pressure pad device, fixed at construction for the handlers
 * that receive it.
 */
using System;

namespace TelnoRen.Collect.Interfaces
{
    public class PressurePadDeviceChangedEventArgs : EventArgs
    {
        public readonly IPressurePadDevice Device;

        public PressurePadDeviceChangedEventArgs(IPressurePadDevice device)
        {
            Device = device;
        }
    }
}
