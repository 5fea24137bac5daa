/*
 * Presents hardware capture-trigger options for the settings UI and groups the hardware
 * sub-setting view models. Each trigger property setter stores the value locally and passes it to
 * the capture settings through UpdateAndSaveIfNeeded, so UI edits and programmatic updates both
 * reach the stored settings. Capture-parameter changes from the subscription drive the show and
 * use flags from the available trigger types. A save of the capture settings pushes the stored
 * jump-off value back in through its setter. Dispose tears down the subscription, three of the
 * child view models and the Saved handler.
 */
#nullable enable
using System;
using System.Reactive;
using System.Runtime.CompilerServices;
using TelnoRen.ViewModel.Interfaces.Settings;
using ReactiveUI;
using MotionCatalyst.Settings;
using System.Reactive.Linq;
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Settings
{
    public class HardwareSettingsVM : ReactiveObject, IHardwareSettingsVM
    {
        public ViewModel.Interfaces.Settings.Hardware.IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }
        public Interfaces.Settings.Hardware.ILaunchMonitorSettingsVM LaunchMonitorSettings { get; }

        public ViewModel.Interfaces.LightingControlSettings.ILightingControlSettingsVM LightingControlSettings { get; }
        public ViewModel.Interfaces.Settings.Hardware.IQualisysTrackManagerSettingsVM QualisysTrackManagerSettings { get; }

        /// <summary>
        /// Capture settings section read at construction and written by every trigger setter; it
        /// also raises the Saved event handled below.
        /// </summary>
        private readonly CaptureSettings _captureSettings;
        private bool _useJumpOffTrigger;
        private bool _showJumpOffTrigger;
        private bool _useForcePeakTrigger;
        private bool _showForcePeakTrigger;
        private bool _useCopDistributionShiftTrigger;
        private bool _showCopDistributionShiftTrigger;

        /// <summary>
        /// Holds the capture-parameter subscription so Dispose can end it in one call.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new();
        /// <summary>
        /// Set once Dispose has run, so a repeated call returns without disposing children or
        /// unhooking the handler a second time.
        /// </summary>
        private bool _isDisposed;

        public HardwareSettingsVM(ISettingsModel settingsModel,
            Interfaces.Settings.Hardware.IAudioTriggerDeviceSettingsVM audioTriggerDeviceSettingsVM,
            Interfaces.Settings.Hardware.ILaunchMonitorSettingsVM launchMonitorSettingsVM,
            Interfaces.LightingControlSettings.ILightingControlSettingsVM lightingControlSettingsVM,
            Interfaces.Settings.Hardware.IQualisysTrackManagerSettingsVM qualisysTrackManagerSettingsVM,
            ICurrentCaptureParametersModel captureParametersModel)
        {
            _captureSettings = settingsModel.Capture;
            AudioTriggerDeviceSettings = audioTriggerDeviceSettingsVM ?? throw new ArgumentNullException(nameof(audioTriggerDeviceSettingsVM));
            LaunchMonitorSettings = launchMonitorSettingsVM ?? throw new ArgumentNullException(nameof(launchMonitorSettingsVM));
            LightingControlSettings = lightingControlSettingsVM ?? throw new ArgumentNullException(nameof(lightingControlSettingsVM));
            QualisysTrackManagerSettings = qualisysTrackManagerSettingsVM ?? throw new ArgumentNullException(nameof(qualisysTrackManagerSettingsVM));

            // Each emitted capture-parameter set updates the trigger flags through their setters,
            // so those values are also passed on to the settings.
            captureParametersModel.CurrentCaptureParameters
                .Subscribe(OnCaptureParameterChange)
                .AddTo(_subscriptions);

            // Backing fields are assigned directly rather than through the setters, so loading the
            // stored values neither raises notifications nor calls UpdateAndSaveIfNeeded.
            _useJumpOffTrigger = settingsModel.Capture.UseJumpOffTrigger;
            _useForcePeakTrigger = settingsModel.Capture.UseForcePeakTrigger;
            _useCopDistributionShiftTrigger = settingsModel.Capture.UseCopDistributionShiftTrigger;

            // Unhooked in Dispose; otherwise the settings object would keep a reference to this
            // view model and keep calling it after disposal.
            _captureSettings.Saved += CaptureSettingsSaved;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // The flag is set in finally, so even if one of the disposals throws, later calls
            // return early instead of running them again.
            try
            {
                _subscriptions.Dispose();
                AudioTriggerDeviceSettings.Dispose();
                LaunchMonitorSettings.Dispose();
                LightingControlSettings.Dispose();
                _captureSettings.Saved -= CaptureSettingsSaved;
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Example: with ForceJumpOff and ForcePeak available but not CopDistributionShift, both
        /// jump-off flags and both force-peak flags become true and ShowCopDistributionShiftTrigger
        /// becomes false, while UseCopDistributionShiftTrigger keeps its value. HasFlag is true
        /// only when every bit of the tested value is set.
        /// </summary>
        private void OnCaptureParameterChange(ICaptureParameters captureParameters)
        {
            ShowJumpOffTrigger = captureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.ForceJumpOff);
            UseJumpOffTrigger = captureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.ForceJumpOff);

            ShowForcePeakTrigger = captureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.ForcePeak);
            UseForcePeakTrigger = captureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.ForcePeak);

            ShowCopDistributionShiftTrigger = captureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.CopDistributionShift);
        }

        public bool UseJumpOffTrigger
        {
            get => _useJumpOffTrigger;
            set
            {
                // RaiseAndSetIfChanged notifies only when the value differs, but the save call
                // below runs on every set; whether anything is written is left to
                // UpdateAndSaveIfNeeded.
                this.RaiseAndSetIfChanged(ref _useJumpOffTrigger, value);
                _captureSettings.UpdateAndSaveIfNeeded(v => v.UseJumpOffTrigger, value);
            }
        }

        public bool ShowJumpOffTrigger
        {
            get => _showJumpOffTrigger;
            set
            {
                this.RaiseAndSetIfChanged(ref _showJumpOffTrigger, value);
                _captureSettings.UpdateAndSaveIfNeeded(v => v.ShowJumpOffTriggerOption, value);
            }
        }

        public bool UseForcePeakTrigger
        {
            get => _useForcePeakTrigger;
            set
            {
                this.RaiseAndSetIfChanged(ref _useForcePeakTrigger, value);
                _captureSettings.UpdateAndSaveIfNeeded(v => v.UseForcePeakTrigger, value);
            }
        }

        public bool ShowForcePeakTrigger
        {
            get => _showForcePeakTrigger;
            set
            {
                this.RaiseAndSetIfChanged(ref _showForcePeakTrigger, value);
                _captureSettings.UpdateAndSaveIfNeeded(v => v.ShowForcePeakTriggerOption, value);
            }
        }

        public bool UseCopDistributionShiftTrigger
        {
            get => _useCopDistributionShiftTrigger;
            set
            {
                // The field is assigned directly, so unlike the other trigger properties no change
                // notification is raised here; the value is still passed to the settings.
                _useCopDistributionShiftTrigger = value;
                _captureSettings.UpdateAndSaveIfNeeded(v => v.UseCopDistributionShiftTrigger, value);
            }
        }

        public bool ShowCopDistributionShiftTrigger
        {
            get => _showCopDistributionShiftTrigger;
            set
            {
                this.RaiseAndSetIfChanged(ref _showCopDistributionShiftTrigger, value);
                _captureSettings.UpdateAndSaveIfNeeded(v => v.ShowCopDistributionShiftOption, value);
            }
        }

        /// <summary>
        /// Runs when the capture settings are saved; going through the setter raises a notification
        /// if the stored jump-off value differs and calls UpdateAndSaveIfNeeded again with that
        /// same value.
        /// </summary>
        private void CaptureSettingsSaved(CaptureSettings settings)
        {
            UseJumpOffTrigger = settings.UseJumpOffTrigger;
        }
    }
}
