/*
 * Builds a UI-bound collection of debug view models, one for each hardware device under each
 * sensor plate device. The sensor plate list's change set moves to the UI scheduler and
 * TransformMany flattens it into force-plate or pressure-pad debug view models. DisposeMany
 * disposes those view models when they leave the list. Bind fills the read-only collection shown
 * to the view, and the subscription lives in a disposable group that Dispose releases only once.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    public sealed class HardwareDeviceDebugViewVM : MelraLin.WPF.VM.ViewModelBase, IHardwareStatusDebugViewVM, IDisposable
    {
        private readonly DisposableGroup _cd = new();
        private readonly ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> _devicesStatusDebugVMs;
        private bool _isDisposed;


        public HardwareDeviceDebugViewVM(
            ISensorPlateDevicesListVM sensorPlateDevicesListVM,
            ISettingsModel settings)
        {
            ArgumentNullException.ThrowIfNull(sensorPlateDevicesListVM);
            ArgumentNullException.ThrowIfNull(settings);

            var connection = sensorPlateDevicesListVM.SensorPlateDevicesList.Connect()
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .TransformMany(sensorPlateDeviceVM => sensorPlateDeviceVM.HardwareDevices.Select(IDeviceStatusDebugViewVM (v) => v switch
                {
                    IHardwareDeviceForcePlateVM hardwareDeviceForcePlateVM => new ForcePlateDebugVM(hardwareDeviceForcePlateVM, settings),
                    IHardwareDevicePressurePadVM hardwareDevicePressurePadVM => new DeviceStatusDebugViewPressurePadVM(hardwareDevicePressurePadVM),
                    _ => throw new ArgumentOutOfRangeException(nameof(v)),
                }))
                .DisposeMany();

            // Bind assigns _devicesStatusDebugVMs through its out parameter while this call runs,
            // so the readonly field is set before the constructor returns and before
            // DevicesStatusDebugVMs can be read.
            _cd.Add(connection
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _devicesStatusDebugVMs)
                .Subscribe());
        }


        public ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> DevicesStatusDebugVMs => _devicesStatusDebugVMs;


        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _cd.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
