/*
 * Base for connectivity services that watch Windows device interfaces of one class and keep only
 * the devices a subclass accepts. The constructor builds a change set filtered by FilterDevice,
 * logs any error and ends that stream quietly, and holds the result as WindowsDevices. Subclasses
 * supply Devices, built from those entries. Each service reports exactly one device type.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.Core
{
    public abstract class HardwareSystemConnectivityServiceWindowsDevice<TDeviceType, TDeviceIdentifier> : IHardwareSystemConnectivityService<TDeviceType, TDeviceIdentifier>
    {
        private bool _isDisposed;

        /// <summary>
        /// Uses the USB device interface class when no class is given.
        /// </summary>
        protected HardwareSystemConnectivityServiceWindowsDevice(IWindowsDeviceModel windowsDeviceModel, TDeviceType type)
            : this(windowsDeviceModel, type, DeviceInterfaceClasses.UsbDevice)
        {

        }

        protected HardwareSystemConnectivityServiceWindowsDevice(IWindowsDeviceModel windowsDeviceModel, TDeviceType type, DeviceClassInfo deviceClassInfo)
        {
            if (deviceClassInfo == null) { throw new ArgumentNullException("deviceClassInfo"); }

            Type = type;

            // FilterDevice is passed as the filter, so each subclass decides which Windows devices
            // count. Errors are logged and replaced by an empty sequence, so the list completes
            // instead of faulting.
            WindowsDevices = windowsDeviceModel.CreateDeviceChangeSet(deviceClassInfo, FilterDevice)
                                               .Catch((Exception a) =>
                                               {
                                                   Log.Collect.Error(a, $"Error when listening on the WindowsDevices property");
                                                   return Observable.Empty<IChangeSet<DeviceInfo>>();
                                               })
                                               .AsObservableList();
        }

        protected abstract bool FilterDevice(DeviceInfo device);

        public TDeviceType Type { get; }

        public TDeviceType[] Types
        {
            get
            {
                // A new one-element array is built on each read, so callers can't change the
                // stored type.
                return new[] {Type};
            }
        }

        public IObservableList<DeviceInfo> WindowsDevices { get; }

        public abstract IObservableList<TDeviceIdentifier> Devices { get; }

        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The flag is set even if Dispose throws, so the list is never disposed twice.
            try
            {
                WindowsDevices.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
