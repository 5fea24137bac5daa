/*
 * Keeps a live list of Windows devices of one device class for a connectivity service that handles
 * a single device type. The constructor asks the device model for a change set of that class,
 * filtered by the subclass's FilterDevice. It materializes the change set into WindowsDevices.
 * Subclasses supply the public Devices list and address lookup. Dispose releases WindowsDevices
 * once.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;
using MelraLin;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Windows
{
    public abstract class HardwareSystemConnectivityServiceWindowsDevice<TDeviceType, TDeviceIdentifier, TAddress> : IHardwareSystemConnectivityService<TDeviceType, TDeviceIdentifier, TAddress>, IDisposable 
        where TAddress : struct
    {
        private bool _isDisposed;

        public TDeviceType Type { get; }

        /// <summary>
        /// Types always holds exactly one entry: the Type given at construction.
        /// </summary>
        public TDeviceType[] Types => [Type];

        public abstract IObservableList<TDeviceIdentifier> Devices { get; }

        public IObservableList<DeviceInfo> WindowsDevices { get; }

        public abstract TAddress? TryGetAddress(TDeviceIdentifier identifier);

        protected HardwareSystemConnectivityServiceWindowsDevice(IWindowsDeviceModel windowsDeviceModel, TDeviceType type)
            :this(windowsDeviceModel, type, DeviceInterfaceClasses.UsbDevice)
        {
        }
        
        protected HardwareSystemConnectivityServiceWindowsDevice(IWindowsDeviceModel windowsDeviceModel,
            TDeviceType type, DeviceClassInfo deviceClassInfo)
        {
            ArgumentNullException.ThrowIfNull(deviceClassInfo);
            
            Type = type;
            WindowsDevices = windowsDeviceModel.CreateDeviceChangeSet(deviceClassInfo, FilterDevice)
                .Catch<IChangeSet<DeviceInfo>, Exception>(ex =>
                {
                    Log.Collect.Error(ex, $"Error when listening on the {nameof(WindowsDevices)} property");
                    
                   return System.Reactive.Linq.Observable.Empty<IChangeSet<DeviceInfo>>();
                })
                .AsObservableList();
        }

        protected abstract bool FilterDevice(DeviceInfo device);

        public virtual void Dispose()
        {
            // Repeated calls return here, so the list is disposed at most once.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                WindowsDevices.Dispose();
            }
            finally
            {
                // The flag is set even if disposing the list throws, so a later call will not
                // retry it.
                _isDisposed = true;
            }
        }

    }
}
