/*
 * Exposes the sensor plate version held in hardware settings and raises SensorPlateVersionChanged
 * whenever that setting changes. The version object is looked up from the stored number on every
 * property read rather than cached.
 */
using System;
using System.Reactive.Disposables;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.SensorPlate
{
    public sealed class SensorPlateModel : ISensorPlateModel
    {
        private readonly HardwareSettings _hardwareSettings;
        private readonly CompositeDisposable _cd = new CompositeDisposable();
        private bool _isDisposed;

        public SensorPlateModel(HardwareSettings hardwareSettings)
        {
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));

            // WhenAnyValue emits the current value as soon as it is subscribed, so the handler
            // runs once during construction, before any listener can attach. The subscription
            // lives in _cd until Dispose.
            _cd.Add(
                hardwareSettings.WhenAnyValue(v => v.SensorPlateVersion).Subscribe(HardwareSettingsOnSensorPlateVersionChanged));
        }

        public event Action SensorPlateVersionChanged;

        public ISensorPlateVersion SensorPlateVersion =>
            SensorPlateVersions.GetFromVersionNumber(_hardwareSettings.SensorPlateVersion);

        public void Dispose()
        {
            // Repeated Dispose calls return early. The flag is set in finally, so it is set even
            // if disposing the subscription throws.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _cd.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private void HardwareSettingsOnSensorPlateVersionChanged(int sensorPlateVersion)
        {
            Log.Collect.Debug($"{nameof(SensorPlateModel)}.{nameof(HardwareSettingsOnSensorPlateVersionChanged)}(): Raising state events.");
            SensorPlateVersionChanged?.Invoke();
        }
    }
}
