namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    using System.Collections.Generic;

    public delegate void VirtualComPortDeviceChangedEventHandler(object sender, VirtualComPortDeviceChangedEventArgs args);

    /// <summary>
    /// Finds BrisaVo plates by virtual COM port name and raises events as such ports appear or
    /// disappear.
    /// </summary>
    public interface IBrisaVoConnectivity
    {
        IList<string> GetAvailableDeviceComPortNames();

        event VirtualComPortDeviceChangedEventHandler DeviceAdded;

        event VirtualComPortDeviceChangedEventHandler DeviceRemoved;
    }
}
