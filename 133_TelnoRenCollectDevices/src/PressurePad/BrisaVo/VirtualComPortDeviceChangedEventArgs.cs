/*
 * Event arguments that expose the VirtualComPortDeviceInfo given at construction as a read-only
 * field.
 */
namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    public class VirtualComPortDeviceChangedEventArgs : System.EventArgs
    {
        public readonly VirtualComPortDeviceInfo Device;

        public VirtualComPortDeviceChangedEventArgs(VirtualComPortDeviceInfo device)
        {
            Device = device;
        }
    }
}
