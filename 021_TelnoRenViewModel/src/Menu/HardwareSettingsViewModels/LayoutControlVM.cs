/*
 * Keeps the composite hardware device from a live device list as the layout, and works out whether
 * component detection should be offered. The constructor sets up two reactive pipelines over the
 * same device list. The first keeps Layout pointing at the first composite device. The second
 * combines the filtered sensor plate devices, the device list and a correctness flag into
 * ShowComponentDetection. Both subscriptions stay alive until Dispose. Two private handlers write
 * a changed force plate or pressure pad into the active device layout settings and persist them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class LayoutControlVM : ReactiveObject, ILayoutControlVM, IDisposable
    {
        /// <summary>
        /// Owns the Layout subscription; it is released in Dispose together with the property
        /// helper.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Backing helper for ShowComponentDetection; it holds the last value computed by the
        /// combined stream.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _showComponentDetectionProp;
        private readonly DeviceLayoutSettings _deviceLayoutSettings;
        private readonly ISensorPlateVersionsVM _sensorPlateVersions;
        /// <summary>
        /// Makes Dispose idempotent.
        /// </summary>
        private bool _isDisposed;
        private ICompositeHardwareDeviceVM _layout;

        public LayoutControlVM(
            ISensorPlateVersionModel sensorPlateVersionModel,
            IDeviceLayoutComponentDetectionVM componentDetection,
            IObservableList<IHardwareDeviceVM> allDeviceVMsObs,
            DeviceLayoutSettings deviceLayoutSettings,
            ISensorPlateVersionsVM sensorPlateVersions,
            HardwareSettings hardwareSettings,
            IObservable<bool> isSensorPlateCorrectForCompositeDevicesObs,
            IFilteredSensorPlateDevicesModel filteredSensorPlateDevicesModel,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel)
        {
            // These five arguments are only null-checked and not stored, so a missing dependency
            // fails at construction.
            if (sensorPlateVersionModel == null)
            {
                throw new ArgumentNullException(nameof(sensorPlateVersionModel));
            }

            if (hardwareSettings == null)
            {
                throw new ArgumentNullException(nameof(hardwareSettings));
            }

            if (isSensorPlateCorrectForCompositeDevicesObs == null)
            {
                throw new ArgumentNullException(nameof(isSensorPlateCorrectForCompositeDevicesObs));
            }

            if (filteredSensorPlateDevicesModel == null)
            {
                throw new ArgumentNullException(nameof(filteredSensorPlateDevicesModel));
            }

            if (activeSensorPlateLayoutModel == null)
            {
                throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
            }

            _deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
            _sensorPlateVersions = sensorPlateVersions ?? throw new ArgumentNullException(nameof(sensorPlateVersions));
            ComponentDetection = componentDetection ?? throw new ArgumentNullException(nameof(componentDetection));

            // Every change to the device list picks the layout again. If no composite device is
            // present, Layout becomes null, and notification fires only when the value actually
            // changes.
            _subscriptions.Add(
                allDeviceVMsObs
                    .Connect()
                    .ToCollection()
                    .Subscribe(allDeviceVMs =>
                    {
                        Layout = allDeviceVMs.OfType<ICompositeHardwareDeviceVM>().FirstOrDefault();
                    }));

            // CombineLatest emits only after all three sources have produced a value, so
            // ShowComponentDetection stays at its default false until then.
            var showComponentDetectionObs = Observable.CombineLatest(
                filteredSensorPlateDevicesModel.Devices,
                allDeviceVMsObs
                    .Connect()
                    .ToCollection(),
                isSensorPlateCorrectForCompositeDevicesObs,
                (
                    hwDevices,
                    allDeviceVMs,
                    isSensorPlateCorrectForFilteredDevice) =>
                {
                    // This takes the first composite device; when none is present it is null and
                    // component detection is not offered.
                    var sensorPlateDevice = allDeviceVMs.FirstOrDefault(d => d is ICompositeHardwareDeviceVM);
                    // For example, with the flag true, two filtered hardware devices and a
                    // composite device of version 18, the result is true; with only one filtered
                    // device it is false.
                    return isSensorPlateCorrectForFilteredDevice && 
                             hwDevices.Count > 1 &&
                             sensorPlateDevice != null &&
                             DoesDeviceSupportComponentDetection(sensorPlateDevice);
                });

            // ToProperty subscribes to the combined stream and raises change notification for
            // ShowComponentDetection whenever a new value arrives.
            _showComponentDetectionProp = showComponentDetectionObs.ToProperty(this, vm => vm.ShowComponentDetection);
        }

        public IDeviceLayoutComponentDetectionVM ComponentDetection { get; }

        public ICompositeHardwareDeviceVM Layout
        {
            get => _layout;
            private set => this.RaiseAndSetIfChanged(ref _layout, value);
        }

        public bool ShowComponentDetection => _showComponentDetectionProp.Value;

        /// <summary>
        /// Compares against newly built version instances, so a match depends on the version types'
        /// Equals treating separate instances as equal; only these two versions qualify.
        /// </summary>
        private bool DoesDeviceSupportComponentDetection(IHardwareDeviceVM filteredHwDeviceVM)
        {
            return filteredHwDeviceVM.DeviceVersion.Equals(new SensorPlateVersion18_Baseball())
                || filteredHwDeviceVM.DeviceVersion.Equals(new SensorPlateVersion15_BaseballWithPressure());
        }

        private void OnChangedForcePlateAddress(
            Tuple<IForcePlateDevice, ForcePlateSettings> selectedForcePlate)
        {
            Log.VM.Debug("OnChangedForcePlateAddress is called");

            // If either half of the pair is null, the handler logs and leaves the settings
            // untouched.
            if (selectedForcePlate.Item1 == null || selectedForcePlate.Item2 == null)
            {
                Log.VM.Debug("OnChangedForcePlateAddress : Incoming value is null, aborting");
                return;
            }

            // The settings are built with the force plate version of the currently selected sensor
            // plate version.
            var updateForceplate =
                selectedForcePlate.ToForcePlateSettings(_sensorPlateVersions.SelectedSensorPlateVersion
                    .ForcePlateVersion);
            var activeLayout = _deviceLayoutSettings.GetActiveLayout();
            // The updated entry goes first, and any entry with the same LayoutDeviceId is dropped,
            // so each id keeps one entry; for example, [A, B] updated with B' becomes [B', A].
            var forcePlates = new List<ForcePlateSettings> { updateForceplate };
            forcePlates.AddRange(activeLayout.ForcePlates.Where(info => !info.LayoutDeviceId.Equals(updateForceplate.LayoutDeviceId)));
            activeLayout.ForcePlates = forcePlates;
            // The layout is written back before Save, so the persisted state includes the change.
            _deviceLayoutSettings.AddOrReplace(activeLayout);

            _deviceLayoutSettings.Save();
        }

        private void OnChangedPressurePadAddress(
            Tuple<IPressurePadDevice, PressurePadSettings> selectedPressurePad)
        {
            Log.VM.Debug("OnChangedPressurePadAddress is called");

            if (selectedPressurePad.Item1 == null || selectedPressurePad.Item2 == null)
            {
                Log.VM.Debug("OnChangedPressurePadAddress : Incoming value is null, aborting");
                return;
            }

            // Same merge as for force plates, using the selected version's pressure pad version.
            var updatePressurepad =
                selectedPressurePad.ToPressurePadSettings(_sensorPlateVersions.SelectedSensorPlateVersion
                    .PressurePadVersion);
            var activeLayout = _deviceLayoutSettings.GetActiveLayout();
            var pressurePads = new List<PressurePadSettings> { updatePressurepad };
            // Any older entry with the same LayoutDeviceId is replaced by the updated one, which
            // is placed at the front of the list.
            pressurePads.AddRange(activeLayout.PressurePads.Where(info => !info.LayoutDeviceId.Equals(updatePressurepad.LayoutDeviceId)));
            activeLayout.PressurePads = pressurePads;
            _deviceLayoutSettings.AddOrReplace(activeLayout);

            _deviceLayoutSettings.Save();
        }

        public void Dispose()
        {
            // A second call returns at once.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _showComponentDetectionProp.Dispose();
                _subscriptions.Dispose();
            }
            finally
            {
                // Set in finally, so Dispose is not retried even if one of the disposals throws.
                _isDisposed = true;
            }
        }
    }
}
