/*
 * Two extension methods build change sets of Windows devices from a device model for a given
 * class. One matches devices by the interface GUIDs they expose, the other by their setup class
 * GUID.
 */
using System;
using System.Linq;
using DynamicData;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;

namespace MelraLin.Collect.Windows
{
    public static class WindowsDeviceModelExtensions
    {
        public static IObservable<IChangeSet<DeviceInfo>> CreateDeviceListForInterface(this IWindowsDeviceModel windowsDeviceModel, DeviceClassInfo @interface)
        {
            ArgumentNullException.ThrowIfNull(windowsDeviceModel);
            // A device is kept when any of its interface GUIDs equals the given interface's GUID.
            return windowsDeviceModel.CreateDeviceChangeSet(@interface, v => v.DeviceInterfaceGuids.Contains(@interface.Guid));
        }
       
        public static IObservable<IChangeSet<DeviceInfo>> CreateDeviceListForClass(this IWindowsDeviceModel windowsDeviceModel, 
            DeviceClassInfo @class)
        {
            ArgumentNullException.ThrowIfNull(windowsDeviceModel);
            // Devices are compared on their single ClassGuid rather than their interface list.
            return windowsDeviceModel.CreateDeviceChangeSet(@class, v => v.ClassGuid.Equals(@class.Guid));
        }
    }
}
