/*
 * Exposes nine ProcAmp image controls of a DirectShow camera, from brightness to gain, as setting
 * entries. Each entry is built by CreateSettingsVM and kept in _settings, so Update can refresh
 * them from the device in creation order. Entries report edits through the two ValueChanged
 * handlers. Each handler first mirrors the value or the Auto/Manual mode into the video source's
 * SettingsDirectShow. Unless the change arrives while updating, it then writes the change to the
 * device through the IDirectshowConfigurator taken from the device config. Mode changes and the
 * restore-defaults command end with a full refresh, so the entries reread what the device reports.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.WpfFramework.VM;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    /// <summary>
    /// Implements both handler interfaces because each entry is given this object as its handler
    /// and reports either an int value tagged by DirectshowSettingInt or an Auto flag tagged by
    /// DirectshowSettingMode.
    /// </summary>
    public class CameraConfigSettingsDirectshowProcAmpVM : ViewModelBase, ICameraConfigSettingsDirectshowProcAmpVM, 
        IHandleValueChangedHandler<int, DirectshowSettingInt>, 
        IHandleValueChangedHandler<bool, DirectshowSettingMode>
    {
        #region Constructors

        /// <summary>
        /// _videoDevice supplies the configurator for device reads and writes; _videoSource holds
        /// the settings copy that the UpdateSettings methods keep in step with each change.
        /// </summary>
        private readonly IVideoDevice _videoDevice;
        private readonly VideoSourceDirectShow _videoSource;

        public CameraConfigSettingsDirectshowProcAmpVM(IVideoDevice videoDevice, VideoSourceDirectShow videoSource)
        {
            _videoDevice = videoDevice;
            _videoSource = videoSource;

            // _settings is created by its field initializer before this body runs, so
            // CreateSettingsVM can already add to it; the creation order below is the order in
            // which Update refreshes the entries.
            Brightness = CreateSettingsVM("Brightness",
                DirectshowSettingMode.BrightnessMode,
                DirectshowSettingInt.ProcAmpBrightness);

            Contrast = CreateSettingsVM("Contrast",
                DirectshowSettingMode.ContrastMode,
                DirectshowSettingInt.ProcAmpContrast);

            Hue = CreateSettingsVM("Hue",
                DirectshowSettingMode.HueMode,
                DirectshowSettingInt.ProcAmpHue);

            Saturation = CreateSettingsVM("Saturation",
                DirectshowSettingMode.SaturationMode,
                DirectshowSettingInt.ProcAmpSaturation);

            Sharpness = CreateSettingsVM("EdgeEnhancement",
                DirectshowSettingMode.SharpnessMode,
                DirectshowSettingInt.ProcAmpSharpness);

            Gamma = CreateSettingsVM("Gamma",
                DirectshowSettingMode.GammaMode,
                DirectshowSettingInt.ProcAmpGamma);

            WhiteBalance = CreateSettingsVM("White Balance",
                DirectshowSettingMode.WhiteBalanceMode,
                DirectshowSettingInt.ProcAmpWhiteBalance);

            BacklightCompensation = CreateSettingsVM("Backlight Comp",
                DirectshowSettingMode.BacklightCompensationMode,
                DirectshowSettingInt.ProcAmpBacklightCompensation);

            Gain = CreateSettingsVM("Gain",
                DirectshowSettingMode.GainMode,
                DirectshowSettingInt.ProcAmpGain);
        }

        #endregion

        #region Public Properties

        public ICameraConfigSettingsDirectshowProcAmpSettingVM Brightness { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Contrast { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Hue { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Saturation { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Sharpness { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Gamma { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM WhiteBalance { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM BacklightCompensation { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Gain { get; }

        #endregion

        #region Commands

        private ICommand _restoreDefaultsCommand;

        /// <summary>
        /// Built on first read and cached, so every binding gets the same command instance.
        /// </summary>
        public ICommand RestoreDefaultsCommand
        {
            get { return _restoreDefaultsCommand ?? (_restoreDefaultsCommand = new DelegateCommand(HandleRestoreDefaultsCommand)); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns at once when update is true; a refresh needs false or no argument. The entries
        /// read their values from the configurator one after another, and the first exception ends
        /// the loop and is logged, so later entries keep their old values. If the device config is
        /// not an IDirectshowConfigurator, no entry is touched.
        /// </summary>
        public async void Update(bool update = false)
        {
            if (update)
                return;

            try
            {
                var configuratorX = _videoDevice.GetConfig();

                var configurator = configuratorX as IDirectshowConfigurator;
                if (configurator == null)
                    return;

                foreach (var x in _settings)
                {
                    await x.UpdateAsync(configurator);
                }
            }
            catch (Exception x)
            {
                Log.VM.Error(x);
            }
        }

        /// <summary>
        /// Example: switching Brightness to automatic arrives as (true, BrightnessMode, false).
        /// ProcAmpBrightnessFlag becomes "Auto", the device mode is set to "Auto", and
        /// Update(false) then rereads every entry. With updating true, only the local flag changes.
        /// </summary>
        public async void ValueChanged(bool value, DirectshowSettingMode tag, bool updating)
        {
            UpdateSettings(tag, value);

            if (updating)
                return;

            try
            {
                // The direct cast sits inside the try, so a config of another type is logged like
                // a failed write, and the refresh below still runs.
                await ((IDirectshowConfigurator)_videoDevice.GetConfig()).SetModeSettingValueAsync(tag, value ? "Auto" : "Manual");
            }
            catch (Exception x)
            {
                Log.VM.Error(x);
            }

            // updating is always false at this point because of the early return above, so this
            // call does refresh.
            Update(updating);
        }

        /// <summary>
        /// Mirrors the number into SettingsDirectShow and, unless updating, sends it to the device;
        /// unlike the mode handler, no refresh follows.
        /// </summary>
        public void ValueChanged(int value, DirectshowSettingInt tag, bool updating)
        {
            // A tag without a case in UpdateSettings throws here, before the device is written.
            UpdateSettings(tag, value);

            if (updating)
                return;

            ((IDirectshowConfigurator)_videoDevice.GetConfig()).SetIntSettingValueAsync(tag, value);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Hands this VM to the entry as its handler together with both tags, so the entry can
        /// report its value and its mode separately; the entry is also kept in _settings for
        /// Update.
        /// </summary>
        private ICameraConfigSettingsDirectshowProcAmpSettingVM CreateSettingsVM(string setting, 
            DirectshowSettingMode mode, DirectshowSettingInt value)
        {
            var vm = new CameraConfigSettingsDirectshowProcAmpSettingVM(this, setting, mode, value);

            _settings.Add(vm);

            return vm;
        }

        /// <summary>
        /// The device reset is awaited, so the refresh that follows reads the applied defaults.
        /// </summary>
        private async void HandleRestoreDefaultsCommand()
        {
            var configurator = _videoDevice.GetConfig() as IDirectshowConfigurator;
            if (configurator != null)
            {
                try
                {
                    await configurator.RunSettingCommandAsync(DirectshowSettingCommand.DefaultVideoProcAmp);
                }
                catch (Exception x)
                {
                    Log.VM.Error(x);
                }
            }

            // Runs even when the reset threw, so the entries reread whatever state the device is
            // left in.
            Update(false);
        }

        /// <summary>
        /// Copies the value into the matching ProcAmp property of the video source settings.
        /// ColorEnable has a case here as well, making ten mapped tags, and any other tag throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateSettings(DirectshowSettingInt key, int value)
        {
            switch (key)
            {
                case DirectshowSettingInt.ProcAmpBrightness:
                    _videoSource.SettingsDirectShow.ProcAmpBrightness = value;
                    break;

                case DirectshowSettingInt.ProcAmpContrast:
                    _videoSource.SettingsDirectShow.ProcAmpContrast = value;
                    break;

                case DirectshowSettingInt.ProcAmpHue:
                    _videoSource.SettingsDirectShow.ProcAmpHue = value;
                    break;

                case DirectshowSettingInt.ProcAmpSaturation:
                    _videoSource.SettingsDirectShow.ProcAmpSaturation = value;
                    break;

                case DirectshowSettingInt.ProcAmpSharpness:
                    _videoSource.SettingsDirectShow.ProcAmpSharpness = value;
                    break;

                case DirectshowSettingInt.ProcAmpGamma:
                    _videoSource.SettingsDirectShow.ProcAmpGamma = value;
                    break;

                case DirectshowSettingInt.ProcAmpColorEnable:
                    _videoSource.SettingsDirectShow.ProcAmpColorEnable = value;
                    break;

                case DirectshowSettingInt.ProcAmpWhiteBalance:
                    _videoSource.SettingsDirectShow.ProcAmpWhiteBalance = value;
                    break;

                case DirectshowSettingInt.ProcAmpBacklightCompensation:
                    _videoSource.SettingsDirectShow.ProcAmpBacklightCompensation = value;
                    break;

                case DirectshowSettingInt.ProcAmpGain:
                    _videoSource.SettingsDirectShow.ProcAmpGain = value;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(key));
            }
        }

        /// <summary>
        /// Stores true as "Auto" and false as "Manual", the same strings ValueChanged sends to the
        /// device, so the saved flag and the device mode match. Ten modes are mapped; any other tag
        /// throws.
        /// </summary>
        private void UpdateSettings(DirectshowSettingMode key, bool value)
        {
            switch (key)
            {
                case DirectshowSettingMode.BrightnessMode:
                    _videoSource.SettingsDirectShow.ProcAmpBrightnessFlag = value ? "Auto" : "Manual";
                    break;

                case DirectshowSettingMode.ContrastMode:
                    _videoSource.SettingsDirectShow.ProcAmpContrastFlag = value ? "Auto" : "Manual";
                    break;

                case DirectshowSettingMode.HueMode:
                    _videoSource.SettingsDirectShow.ProcAmpHueFlag = value ? "Auto" : "Manual";
                    break;

                case DirectshowSettingMode.SaturationMode:
                    _videoSource.SettingsDirectShow.ProcAmpSaturationFlag = value ? "Auto" : "Manual";
                    break;

                case DirectshowSettingMode.SharpnessMode:
                    _videoSource.SettingsDirectShow.ProcAmpSharpnessFlag = value ? "Auto" : "Manual";
                    break;

                case DirectshowSettingMode.GammaMode:
                    _videoSource.SettingsDirectShow.ProcAmpGammaFlag = value ? "Auto" : "Manual";
                    break;

                case DirectshowSettingMode.ColorEnableMode:
                    _videoSource.SettingsDirectShow.ProcAmpColorEnableFlag = value ? "Auto" : "Manual";
                    break;

                case DirectshowSettingMode.WhiteBalanceMode:
                    _videoSource.SettingsDirectShow.ProcAmpWhiteBalanceFlag = value ? "Auto" : "Manual";
                    break;

                case DirectshowSettingMode.BacklightCompensationMode:
                    _videoSource.SettingsDirectShow.ProcAmpBacklightCompensationFlag = value ? "Auto" : "Manual";
                    break;

                case DirectshowSettingMode.GainMode:
                    _videoSource.SettingsDirectShow.ProcAmpGainFlag = value ? "Auto" : "Manual";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(key));
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Holds every entry built by CreateSettingsVM in creation order; it is typed as the
        /// concrete entry class because Update calls each entry's UpdateAsync with the
        /// configurator.
        /// </summary>
        private readonly List<CameraConfigSettingsDirectshowProcAmpSettingVM> _settings = new List<CameraConfigSettingsDirectshowProcAmpSettingVM>();

        #endregion
    }
}
