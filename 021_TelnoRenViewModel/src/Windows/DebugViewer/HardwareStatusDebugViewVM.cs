/*
 * Keeps two read-only lists of device status view models in step with the connected force plates
 * and pressure pads. Each device from the two DynamicData sources is wrapped on the UI scheduler,
 * and both kinds of wrapper share one stance sensor tab built at construction. DisposeMany
 * disposes each wrapper when its device is removed or its pipeline ends. Dispose ends both
 * pipelines together, and later calls do nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using MelraLin.WpfFramework.VM;
using DynamicData;
using TelnoRen.Services.Logging;
using TelnoRen.Installation.Info;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    public class HardwareStatusDebugViewVM : ViewModelBase, IHardwareStatusDebugViewVM
    {
        private readonly ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> _forcePlates;
        private readonly ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> _pressurePads;

        private bool _isDisposed;

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public HardwareStatusDebugViewVM(IDialogsVM dialogsVm, ISettingsModel settings,
                                         IForcePlateDevicesModel forcePlateDevicesModel,
                                         IPressurePadDevicesModel pressurePadDevicesModel,IApplicationPaths applicationPaths)
        {
            // One tab instance is shared by every force plate and pressure pad entry; it is given
            // the hardware settings, the default pad identifier and a fixed calibration address
            // string.
            var stanceSensorTab = new StanceSensorTabVM(dialogsVm, settings.Hardware, pressurePadDevicesModel, applicationPaths,
                                                        PressurePadIdentifier.Default, "http://downloads.example/get_calibration.php");

            {
                // Each pipeline sits in its own brace block so both can use the local name
                // devices.
                var devices = forcePlateDevicesModel.Devices.Connect().ObserveOn(ThreadingDiscipline.UiScheduler)
                                                    .Transform(forcePlate => (IDeviceStatusDebugViewVM)new DeviceStatusDebugViewForcePlateVM(forcePlate, stanceSensorTab))
                                                    .DisposeMany();

                // Bind assigns the read-only field through its out parameter, which is only
                // possible here in the constructor.
                _subscriptions.Add(devices.ObserveOn(ThreadingDiscipline.UiScheduler).Bind(out _forcePlates).Subscribe());
            }

            {
                // Same pipeline as for force plates, wrapping each pressure pad in its own status
                // view model.
                var devices = pressurePadDevicesModel.Devices.Connect().ObserveOn(ThreadingDiscipline.UiScheduler)
                                                     .Transform(pressurePad => (IDeviceStatusDebugViewVM)new DeviceStatusDebugViewPressurePadVM(pressurePad, stanceSensorTab))
                                                     .DisposeMany();

                _subscriptions.Add(devices.ObserveOn(ThreadingDiscipline.UiScheduler).Bind(out _pressurePads).Subscribe());
            }
        }

        public ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> ForcePlates => _forcePlates;
        
        public ReadOnlyObservableCollection<IDeviceStatusDebugViewVM> PressurePads => _pressurePads;

        #region IDisposable

        /// <summary>
        /// The flag makes repeated calls harmless.
        /// </summary>
        public void Dispose()
        {
            if(_isDisposed) { return; }

            try
            {
                _subscriptions.Dispose();
            }
            finally { _isDisposed = true; }
        }
        #endregion
    }
}
