/*
 * Exposes the sensor plate layout shown in hardware settings and decides whether the component
 * detection panel is visible. Layout follows the first view model in the shared device list.
 * ShowComponentDetection is recomputed whenever the detected hardware devices, the device list or
 * the current sensor plate version changes. It is true only for a dual force plate version that
 * matches the detected one, with more than one hardware device present.
 */
#region

using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.ViewModel.Interfaces;
using Log = TelnoRen.Services.Logging.Log;

#endregion

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class SensorPlateLayoutSettingsVM : ReactiveObject, ISensorPlateLayoutSettingsVM
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly ObservableAsPropertyHelper<bool> _showComponentDetectionProp;

        private ISensorPlateDeviceVM _layout;

        /// <summary>
        /// componentDetection is the only dependency stored. The others are used only to build the
        /// subscriptions below.
        /// </summary>
        public SensorPlateLayoutSettingsVM(ISensorPlateVersionModel sensorPlateVersionModel, IDeviceLayoutComponentDetectionVM componentDetection,
            HardwareSettings hardwareSettings, ISensorPlateDevicesListVM sensorPlateDevicesListVM, IDetectedSensorPlateDevicesModel detectedSensorPlateDevicesModel,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel)
        {
            if (sensorPlateVersionModel == null) throw new ArgumentNullException(nameof(sensorPlateVersionModel));
            if (hardwareSettings == null) throw new ArgumentNullException(nameof(hardwareSettings));
            if (sensorPlateDevicesListVM == null) throw new ArgumentNullException(nameof(sensorPlateDevicesListVM));
            if (detectedSensorPlateDevicesModel == null) throw new ArgumentNullException(nameof(detectedSensorPlateDevicesModel));
            if (activeSensorPlateLayoutModel == null) throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));

            ComponentDetection = componentDetection ?? throw new ArgumentNullException(nameof(componentDetection));

            _subscriptions.Add(sensorPlateDevicesListVM.SensorPlateDevicesList.Connect().ToCollection().Subscribe(allDeviceVMs =>
            {
                // Only the first plate is shown, and an empty list sets Layout to null.
                // RaiseAndSetIfChanged notifies only when the reference differs.
                Layout = allDeviceVMs.OfType<ISensorPlateDeviceVM>().FirstOrDefault();
            }));

            // CombineLatest emits nothing until all three sources have produced a value, so
            // ShowComponentDetection reads false until then. Example: two hardware devices and a
            // dual force version equal to the version detected for the first plate give true. The
            // same setup with one device gives false. With an empty list, the version is compared
            // against null.
            IObservable<bool> showDetectionObs = detectedSensorPlateDevicesModel.Devices
                .CombineLatest(sensorPlateDevicesListVM.SensorPlateDevicesList.Connect().ToCollection(), sensorPlateVersionModel.SensorPlateVersion,
                    (hwDevices, allDeviceVMs, sensorPlateVersion) => sensorPlateVersion.Equals(allDeviceVMs.FirstOrDefault()?.DescAndDevices.SensorPlateVersionDetected) &&
                                                                     hwDevices.Count > 1 && DoesSensorPlateVersionSupportComponentDetection(sensorPlateVersion))
                .Catch((Exception e) =>
                {
                    // An exception from the sources or the selector is logged, and the stream ends
                    // empty. The property then keeps its last value and stops updating.
                    Log.VM.Error(e, "Error when determining whether devices support component detection or not");
                    return Observable.Empty<bool>();
                });

            _showComponentDetectionProp = showDetectionObs.ToProperty(this, vm => vm.ShowComponentDetection);
        }

        public IDeviceLayoutComponentDetectionVM ComponentDetection { get; }

        public ISensorPlateDeviceVM Layout
        {
            get => _layout;
            private set => this.RaiseAndSetIfChanged(ref _layout, value);
        }

        public bool ShowComponentDetection => _showComponentDetectionProp.Value;

        #region Disposable Pattern

        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                // The property helper holds the only subscription to showDetectionObs. That
                // subscription is not in _subscriptions, so the helper is disposed separately.
                _showComponentDetectionProp.Dispose();
                _subscriptions.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
        #endregion

        private bool DoesSensorPlateVersionSupportComponentDetection(ISensorPlateVersion sensorPlateVersion)
        {
            // Only DualForceSensorPlateVersion supports component detection. Every other version,
            // including null, gives false.
            return sensorPlateVersion is DualForceSensorPlateVersion;
        }
    }
}
