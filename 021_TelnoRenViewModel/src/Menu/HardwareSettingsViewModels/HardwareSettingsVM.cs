/*
 * Groups the hardware settings sections and owns the jump-off trigger option. The constructor
 * takes the child view models and exposes them as they are. UseJumpOffTrigger stays in step with
 * the capture settings in both directions. ShowJumpOffTrigger depends on the licensed product's
 * sport. Dispose ends the sport subscription and disposes the audio trigger, launch monitor and
 * lighting control children.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Capture;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;
using TelnoRen.ViewModel.Menu.HardwareSettingsViewModels.LightingControlSettings;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class HardwareSettingsVM : ReactiveObject, IHardwareSettingsVM
    {
        private readonly CaptureSettings _captureSettings;
        private bool _useJumpOffTrigger;
        private readonly ObservableAsPropertyHelper<bool> _showJumpOffTrigger;

        private bool _isDisposed;

        public ISensorPlateSettingsVM SensorPlateSettings { get; }
        public ISensorPlateLayoutSettingsVM SensorPlateLayoutSettingsVM { get; }
        public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }
        public ILaunchMonitorSettingsVM LaunchMonitorSettings { get; }
        public ILightingControlSettingsVM LightingControlSettings { get; }
        public IQualisysTrackManagerSettingsVM QualisysTrackManagerSettings { get; }

        readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public HardwareSettingsVM(ISettingsModel settingsModel,
            ILicensedProductModel productModel,
            ISensorPlateSettingsVM sensorPlateSettings,
            ISensorPlateLayoutSettingsVM sensorPlateLayoutSettingsVM,
            IAudioTriggerDeviceSettingsVM audioTriggerDeviceSettingsVM,
            ILaunchMonitorSettingsVM launchMonitorSettingsVM,
            ILightingControlSettingsVM lightingControlSettingsVM,
            IQualisysTrackManagerSettingsVM qualisysTrackManagerSettingsVM)
        {
            SensorPlateSettings = sensorPlateSettings ?? throw new ArgumentNullException(nameof(sensorPlateSettings));
            SensorPlateLayoutSettingsVM = sensorPlateLayoutSettingsVM
                                          ?? throw new ArgumentNullException(nameof(sensorPlateLayoutSettingsVM));

            _captureSettings = settingsModel.Capture;
            // When the capture settings change, this handler copies UseJumpOffTrigger from them.
            // Because it goes through the property setter, it also writes the value back and saves
            // again.
            _captureSettings.SettingsChanged += () =>
            {
                UseJumpOffTrigger = _captureSettings.UseJumpOffTrigger;
            };

            AudioTriggerDeviceSettings = audioTriggerDeviceSettingsVM
                                         ?? throw new ArgumentNullException(nameof(audioTriggerDeviceSettingsVM));

            LaunchMonitorSettings = launchMonitorSettingsVM
                                    ?? throw new ArgumentNullException(nameof(launchMonitorSettingsVM));

            LightingControlSettings = lightingControlSettingsVM
                                      ?? throw new ArgumentNullException(nameof(lightingControlSettingsVM));

            QualisysTrackManagerSettings = qualisysTrackManagerSettingsVM
                                           ?? throw new ArgumentNullException(
                                               nameof(qualisysTrackManagerSettingsVM));

            // The option shows for every sport except the two excluded values. Stream errors are
            // logged and end the stream empty, which keeps the last value (false before any). The
            // helper is added to _subscriptions so Dispose ends it.
            _showJumpOffTrigger = productModel.Sport
                .Select(sport => sport != SportEnum.Trackman && sport != SportEnum.Arccos)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether to show the JumpOff trigger or not");

                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.ShowJumpOffTrigger)
                .AddTo(_subscriptions);

            // The backing field is set directly, so construction neither writes back to the
            // capture settings nor saves them.
            _useJumpOffTrigger = settingsModel.Capture.UseJumpOffTrigger;
        }

        public bool UseJumpOffTrigger
        {
            get { return _useJumpOffTrigger; }
            set
            {
                // Every assignment copies the value into the capture settings and saves, even when
                // the value is unchanged. In that case only the change notification is skipped.
                this.RaiseAndSetIfChanged(ref _useJumpOffTrigger, value);

                _captureSettings.UseJumpOffTrigger = value;
                _captureSettings.Save();
            }
        }

        public bool ShowJumpOffTrigger
        {
            get
            {
                // Each read also copies the current visibility into the capture settings'
                // ShowJumpOffTriggerOption, without saving.
                _captureSettings.ShowJumpOffTriggerOption = _showJumpOffTrigger.Value;
                return _showJumpOffTrigger.Value;
            }
        }

        public void Dispose()
        {
            // A second call does nothing, and the flag is set in finally. Only these three
            // children are disposed here.
            if (_isDisposed)
                return;

            try
            {
                _subscriptions.Dispose();
                AudioTriggerDeviceSettings.Dispose();
                LaunchMonitorSettings.Dispose();
                LightingControlSettings.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
