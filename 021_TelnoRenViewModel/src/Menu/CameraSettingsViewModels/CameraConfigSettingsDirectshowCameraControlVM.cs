/*
 * A view model that shows the DirectShow camera-control properties of one video device: exposure,
 * focus, iris, pan, roll, tilt and zoom. Each property is a setting view model registered in
 * _settings, and this class handles the value and mode changes those settings send back. On a
 * change, the new value is first copied into the video source's DirectShow settings and then
 * written to the device configurator. A mode change also refreshes every setting from the device.
 * Restore defaults runs the device's RestoreDefaults command and then refreshes in the same way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraConfigSettingsDirectshowCameraControlVM : ViewModelBase,
        ICameraConfigSettingsDirectshowCameraControlVM, IHandleValueChangedHandler<int, DirectshowSettingInt>,
        IHandleValueChangedHandler<bool, DirectshowSettingMode>
    {
        /// <summary>
        /// This list holds every setting built by CreateSettingsVM, in construction order.
        /// UpdateAsync refreshes them one after another in that order.
        /// </summary>
        private readonly List<CameraConfigSettingsDirectShowCameraControlSettingVM> _settings =
            new List<CameraConfigSettingsDirectShowCameraControlSettingVM>();

        private readonly IVideoDevice _videoDevice;
        /// <summary>
        /// The video source's SettingsDirectShow receives each changed value or mode through the
        /// UpdateSettings overloads.
        /// </summary>
        private readonly VideoSourceDirectShow _videoSource;

        public CameraConfigSettingsDirectshowCameraControlVM(IVideoDevice videoDevice, VideoSourceDirectShow videoSource)
        {
            _videoDevice = videoDevice;
            _videoSource = videoSource;
            // Each CreateSettingsVM call also adds the new setting to _settings, so a property
            // created any other way would be left out of refreshes.
            Exposure = CreateSettingsVM("Exposure", DirectshowSettingMode.Exposure, DirectshowSettingInt.Exposure);
            Focus = CreateSettingsVM("Focus", DirectshowSettingMode.Focus, DirectshowSettingInt.Focus);
            Iris = CreateSettingsVM("Iris", DirectshowSettingMode.Iris, DirectshowSettingInt.Iris);
            Pan = CreateSettingsVM("Pan", DirectshowSettingMode.Pan, DirectshowSettingInt.Pan);
            Roll = CreateSettingsVM("Roll", DirectshowSettingMode.Roll, DirectshowSettingInt.Roll);
            Tilt = CreateSettingsVM("Tilt", DirectshowSettingMode.Tilt, DirectshowSettingInt.Tilt);
            Zoom = CreateSettingsVM("Zoom", DirectshowSettingMode.Zoom, DirectshowSettingInt.Zoom);

        }

        public ICameraConfigSettingsDirectshowCameraControlSettingVM Exposure { get; }

        public ICameraConfigSettingsDirectshowCameraControlSettingVM Focus { get; }

        public ICameraConfigSettingsDirectshowCameraControlSettingVM Iris { get; }

        public ICameraConfigSettingsDirectshowCameraControlSettingVM Pan { get; }

        public ICameraConfigSettingsDirectshowCameraControlSettingVM Roll { get; }

        public ICameraConfigSettingsDirectshowCameraControlSettingVM Tilt { get; }

        public ICameraConfigSettingsDirectshowCameraControlSettingVM Zoom { get; }

        private ICommand _restoreDefaultsCommand;
        /// <summary>
        /// The command is created on first access and then reused.
        /// </summary>
        public ICommand RestoreDefaultsCommand => _restoreDefaultsCommand ?? (_restoreDefaultsCommand =
                new DelegateCommand(async () =>
                {
                    try
                    {
                        await HandleRestoreDefaultsCommandAsync();
                    }
                    catch (Exception)
                    {
                        // An error dialog is shown and then the exception is rethrown.
                        // HandleRestoreDefaultsCommandAsync catches and logs its own exceptions,
                        // though.
                        MessageDialog.Current.ShowErrorDialog("Failed to restore defaults", "Failed to restore default settings.");
                        throw;
                    }
                }));

        /// <summary>
        /// When update is true, the method returns without touching the device. ValueChanged passes
        /// its updating flag here only after returning early on true, so that call always
        /// refreshes.
        /// </summary>
        public async Task UpdateAsync(bool update = false)
        {
            if (update)
            {
                return;
            }

            var configX = _videoDevice.GetConfig();
            // If the device config is not an IDirectshowConfigurator, the as cast gives null and
            // no setting is refreshed.
            var confX = configX as IDirectshowConfigurator;

            if (confX != null)
            {
                // Settings are awaited one at a time, so each device read finishes before the next
                // setting starts.
                foreach (var setX in _settings)
                {
                    await setX.UpdateAsync(confX);
                }
            }
        }

        /// <summary>
        /// The async void signature lets this match the handler interface. Any exception after the
        /// first await goes to the synchronization context rather than to a caller.
        /// </summary>
        public async void ValueChanged(bool value, DirectshowSettingMode tag, bool updating)
        {
            // The local settings copy is updated even during a refresh, so it matches what was
            // read from the device.
            UpdateSettings(tag, value);

            // A change with updating set came from a device refresh, so it is not written back to
            // the device.
            if (updating)
            {
                return;
            }

            // This is a direct cast, so a config of another type throws InvalidCastException here.
            var configX = (IDirectshowConfigurator) _videoDevice.GetConfig();
            // After the mode is switched, every setting is reread, because Value.Enabled in each
            // one depends on whether Auto is on.
            await configX.SetModeSettingValueAsync(tag, value ? "Auto" : "Manual");
            await UpdateAsync(updating);
        }

        public void ValueChanged(int value, DirectshowSettingInt tag, bool updating)
        {
            // Int changes follow the same order as mode changes: local copy first, and a device
            // write only when the change did not come from a refresh.
            UpdateSettings(tag, value);

            if (updating)
            {
                return;
            }

            var configX = (IDirectshowConfigurator) _videoDevice.GetConfig();
            configX.SetIntSettingValueAsync(tag, value);
        }

        /// <summary>
        /// A helper that builds a setting wired to this parent and records it in _settings.
        /// </summary>
        private ICameraConfigSettingsDirectshowCameraControlSettingVM CreateSettingsVM(string n,
            DirectshowSettingMode a, DirectshowSettingInt b)
        {
            var vmX = new CameraConfigSettingsDirectShowCameraControlSettingVM(this, n, a, b);
            _settings.Add(vmX);
            return vmX;
        }

        private async Task HandleRestoreDefaultsCommandAsync()
        {
            try
            {
                var configX = _videoDevice.GetConfig() as IDirectshowConfigurator;

                if (configX != null)
                {
                    // Without a configurator, the defaults command is skipped, but the refresh
                    // below still runs.
                    await configX.RunSettingCommandAsync(DirectshowSettingCommand.RestoreDefaults);
                }

                await UpdateAsync();
            }
            catch (Exception e)
            {
                Log.VM.Error(e);
            }
        }

        /// <summary>
        /// Each int tag is stored in the matching CameraControl property. Tags not listed throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateSettings(DirectshowSettingInt k, int v)
        {
            switch (k)
            {
                case DirectshowSettingInt.Exposure:
                    _videoSource.SettingsDirectShow.CameraControlExposure = v;
                    break;
                case DirectshowSettingInt.Focus:
                    _videoSource.SettingsDirectShow.CameraControlFocus = v;
                    break;
                case DirectshowSettingInt.Iris:
                    _videoSource.SettingsDirectShow.CameraControlIris = v;
                    break;
                case DirectshowSettingInt.Pan:
                    _videoSource.SettingsDirectShow.CameraControlPan = v;
                    break;
                case DirectshowSettingInt.Roll:
                    _videoSource.SettingsDirectShow.CameraControlRoll = v;
                    break;
                case DirectshowSettingInt.Tilt:
                    _videoSource.SettingsDirectShow.CameraControlTilt = v;
                    break;
                case DirectshowSettingInt.Zoom:
                    _videoSource.SettingsDirectShow.CameraControlZoom = v;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("k");
            }
        }

        /// <summary>
        /// The bool is stored as the same "Auto" or "Manual" string that is sent to the device. For
        /// example, false for Focus sets CameraControlFocusFlag to "Manual".
        /// </summary>
        private void UpdateSettings(DirectshowSettingMode k, bool v)
        {
            switch (k)
            {
                case DirectshowSettingMode.Exposure:
                    _videoSource.SettingsDirectShow.CameraControlExposureFlag = v ? "Auto" : "Manual";
                    break;
                case DirectshowSettingMode.Focus:
                    _videoSource.SettingsDirectShow.CameraControlFocusFlag = v ? "Auto" : "Manual";
                    break;
                case DirectshowSettingMode.Iris:
                    _videoSource.SettingsDirectShow.CameraControlIrisFlag = v ? "Auto" : "Manual";
                    break;
                case DirectshowSettingMode.Pan:
                    _videoSource.SettingsDirectShow.CameraControlPanFlag = v ? "Auto" : "Manual";
                    break;
                case DirectshowSettingMode.Roll:
                    _videoSource.SettingsDirectShow.CameraControlRollFlag = v ? "Auto" : "Manual";
                    break;
                case DirectshowSettingMode.Tilt:
                    _videoSource.SettingsDirectShow.CameraControlTiltFlag = v ? "Auto" : "Manual";
                    break;
                case DirectshowSettingMode.Zoom:
                    _videoSource.SettingsDirectShow.CameraControlZoomFlag = v ? "Auto" : "Manual";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("k");
            }
        }
    }
}
