/*
 * Lets callers poll Tactilus connection state and subscribe to device added or removed events.
 */
namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    using System;

    public interface ITactilusConnectivity
    {
        bool GetIsDeviceConnected();

        event EventHandler DeviceAdded;

        event EventHandler DeviceRemoved;
    }
}
