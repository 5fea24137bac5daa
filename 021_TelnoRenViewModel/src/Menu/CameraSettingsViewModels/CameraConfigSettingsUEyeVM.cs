/*
 * Shows the uEye camera's modes, value ranges and current values as settings entries, and keeps
 * them in step with both the camera and the video source's stored uEye settings. The constructor
 * builds one entry per setting and passes this object to each entry as its change handler. A
 * stream driven by the device's IsOpen flag and a one-second timer calls Update, which reads
 * ranges and values from the configurator into the entries. User edits come back through the
 * ValueChanged overloads, which write to the configurator (except region values), copy the value
 * into SettingsUEye and reload. Two commands reopen the device: one applies the region of interest
 * and one runs the maximum pixel clock search.
 */
namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    using System;
    using System.Drawing;
    using System.Linq.Expressions;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Messaging;
    using ReactiveUI;
    using TelnoRen.ViewModel.Interfaces;
    using MelraLin.Collect.Core.Video;
    using MelraLin.Utils;
    using MelraLin.Utils.Extensions;
    using MelraLin.Utils.Types.Extensions;
    using MelraLin.Video.Core;
    using MelraLin.Video.IDS;
    using MelraLin.WPF.Dialogs;
    using MelraLin.WPF.VM;

    /// <summary>
    /// There is one ValueChanged overload per value type, so each entry built by the Create
    /// factories reports back here with its own setting key.
    /// </summary>
    public class CameraConfigSettingsUEyeVM : ViewModelBase, ICameraSettingsEntryUEyeConfigVM, IDisposable, ICameraRoiSettingsVM,
        IHandleValueChangedHandler<string, UEyeModeValueSetting>,
        IHandleValueChangedHandler<int, UEyeIntValueSetting>,
        IHandleValueChangedHandler<double, UEyeDoubleSettingValue>,
        IHandleValueChangedHandler<uint, UEyeUIntValueSetting>
    {
        private readonly IVideoDevice _videoDevice;
        private readonly VideoSourceUEye _videoSource;
        /// <summary>
        /// Holds the refresh subscription; disposing it in Dispose ends the calls to Update.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _sub = new System.Reactive.Disposables.CompositeDisposable();

        public CameraConfigSettingsUEyeVM(IVideoDevice videoDevice, VideoSource videoSource)
        {
            _videoDevice = videoDevice;
            // This is a direct cast, so a source that is not a VideoSourceUEye throws
            // InvalidCastException here, before any entry is built.
            _videoSource = (VideoSourceUEye) videoSource;

            // Each entry gets this object and its setting key, which is how a later edit finds the
            // matching ValueChanged overload and the matching case in UpdateSettings.
            PixelClock = CreateValueVM(UEyeIntValueSetting.PixelClock);

            ExposureMode = CreateListVM(UEyeModeValueSetting.Exposure);
            ExposureValue = CreateValueVM(UEyeDoubleSettingValue.Exposure);
            ExposureAutoMax = CreateValueVM(UEyeDoubleSettingValue.ExposureAutoMax);
            BrightnessAutoReference = CreateValueVM(UEyeIntValueSetting.BrightnessAutoReference);

            FrameRateMode = CreateListVM(UEyeModeValueSetting.FrameRate);
            FrameRateValue = CreateValueVM(UEyeDoubleSettingValue.FrameRate);

            WhiteBalanceMode = CreateListVM(UEyeModeValueSetting.WhiteBalance);
            AutoWhiteBalanceRedOffset = CreateValueVM(UEyeIntValueSetting.WhiteBalanceRedOffset);
            AutoWhiteBalanceBlueOffset = CreateValueVM(UEyeIntValueSetting.WhiteBalanceBlueOffset);
            WhiteBalanceColorGainRedValue = CreateValueVM(UEyeIntValueSetting.WhiteBalanceColorGainRedValue);
            WhiteBalanceColorGainGreenValue = CreateValueVM(UEyeIntValueSetting.WhiteBalanceColorGainGreenValue);
            WhiteBalanceColorGainBlueValue = CreateValueVM(UEyeIntValueSetting.WhiteBalanceColorGainBlueValue);

            MasterGainMode = CreateListVM(UEyeModeValueSetting.MasterGain);
            MasterGainValue = CreateValueVM(UEyeIntValueSetting.MasterGainValue);

            Sharpness = CreateValueVM(UEyeIntValueSetting.Gamma);

            RegionXValue = CreateValueVM(UEyeUIntValueSetting.RegionX);
            RegionYValue = CreateValueVM(UEyeUIntValueSetting.RegionY);
            RegionWidthValue = CreateValueVM(UEyeUIntValueSetting.RegionWidth);
            RegionHeightValue = CreateValueVM(UEyeUIntValueSetting.RegionHeight);

            // The timer starts with zero delay and a one-second period, so while it runs the first
            // Update comes at once and then one every second.
            var delayTime = 0.s();
            var intervalTime = 1.s();

            // Each value that the combined stream emits triggers a full Update, and the
            // subscription stays in _sub until Dispose.
            _sub.Add(videoDevice
                .WhenAnyValue(v => v.IsOpen)
                .SwitchIf(() => Observable.Timer(delayTime, intervalTime))
                .Subscribe(_ => { Update(); }));
        }

        /// <summary>
        /// Can be called more than once, since the flag short-circuits later calls. The flag is set
        /// in finally, so it holds even if disposing the subscription throws.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            try
            {
                _sub.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        [System.ComponentModel.Category("Frame Rate")]
        public SettingsEntryMinMaxValueVM<int> PixelClock { get; }

        [System.ComponentModel.Category("Frame Rate")]
        public SettingsEntryListValueVM<string> FrameRateMode { get; }
        /// <summary>
        /// The command is created on first read and then reused. ApplyROIAsync is async void, so
        /// the command returns before the reopen finishes.
        /// </summary>
        public ICommand ApplyROICommand => _applyROICommand ?? (_applyROICommand = new DelegateCommand(() => { ApplyROIAsync();}));

        [System.ComponentModel.Category("Frame Rate")]
        public SettingsEntryMinMaxValueVM<double> FrameRateValue { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryListValueVM<string> ExposureMode { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<double> ExposureValue { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<double> ExposureAutoMax { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<int> BrightnessAutoReference { get; set; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryListValueVM<string> WhiteBalanceMode { get; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryMinMaxValueVM<int> AutoWhiteBalanceRedOffset { get; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryMinMaxValueVM<int> AutoWhiteBalanceBlueOffset { get; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryMinMaxValueVM<int> WhiteBalanceColorGainRedValue { get; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryMinMaxValueVM<int> WhiteBalanceColorGainGreenValue { get; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryMinMaxValueVM<int> WhiteBalanceColorGainBlueValue { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryListValueVM<string> MasterGainMode { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryMinMaxValueVM<int> MasterGainValue { get; }

        [System.ComponentModel.Category("Filtering")]
        public SettingsEntryMinMaxValueVM<int> Sharpness { get; }

        [System.ComponentModel.Category("Region of Interest")]
        public SettingsEntryMinMaxValueVM<uint> RegionXValue { get; }

        [System.ComponentModel.Category("Region of Interest")]
        public SettingsEntryMinMaxValueVM<uint> RegionYValue { get; }

        [System.ComponentModel.Category("Region of Interest")]
        public SettingsEntryMinMaxValueVM<uint> RegionWidthValue { get; }

        [System.ComponentModel.Category("Region of Interest")]
        public SettingsEntryMinMaxValueVM<uint> RegionHeightValue { get; }

        /// <summary>
        /// This is cached the same way as ApplyROICommand and runs the async void pixel clock
        /// search.
        /// </summary>
        public ICommand FindMaximumPixelClockCommand => _findMaximumPixelClockCommand ?? (_findMaximumPixelClockCommand = new DelegateCommand(CalculateMaximumPixelClock));

        /// <summary>
        /// Enabled states are computed before the modes are reloaded, so they follow the mode
        /// values from the previous refresh until the next call. After that, unless update is true
        /// or the device is closed, every entry is reloaded from the configurator.
        /// </summary>
        private void Update(bool update = false)
        {
            try
            {
                UpdateSettingsStates();

                // When update is true, only the enabled states change. The ValueChanged overloads
                // pass their updating flag, which is always false by the time they get here, so
                // they get the full reload.
                if(update)
                    return;
                if (!_videoDevice.IsOpen)
                    return;

                // One configurator is fetched and used for the whole pass; the cast throws if the
                // device's config is not an IUEyeConfigurator.
                var c = (IUEyeConfigurator)_videoDevice.GetConfig();

                // Only the mode entries copy the value they read into SettingsUEye during a
                // refresh; the numeric entries below update only what the view shows.
                UpdateSetting(c, ExposureMode, UEyeModeValueSetting.Exposure, a => { _videoSource.SettingsUEye.ExposureMode = a; });
                UpdateSetting(c, FrameRateMode, UEyeModeValueSetting.FrameRate, a => { _videoSource.SettingsUEye.FrameRateMode = a; });
                UpdateSetting(c, WhiteBalanceMode, UEyeModeValueSetting.WhiteBalance, a => { _videoSource.SettingsUEye.WhiteBalanceMode = a; });
                UpdateSetting(c, MasterGainMode, UEyeModeValueSetting.MasterGain, a => { _videoSource.SettingsUEye.MasterGainMode = a; });

                UpdateSetting(c, PixelClock, UEyeIntValueSetting.PixelClock);

                UpdateSetting(c, ExposureValue, UEyeDoubleSettingValue.Exposure);
                UpdateSetting(c, ExposureAutoMax, UEyeDoubleSettingValue.ExposureAutoMax);
                UpdateSetting(c, BrightnessAutoReference, UEyeIntValueSetting.BrightnessAutoReference);

                UpdateSetting(c, FrameRateValue, UEyeDoubleSettingValue.FrameRate);

                UpdateSetting(c, AutoWhiteBalanceBlueOffset, UEyeIntValueSetting.WhiteBalanceBlueOffset);
                UpdateSetting(c, AutoWhiteBalanceRedOffset, UEyeIntValueSetting.WhiteBalanceRedOffset);
                UpdateSetting(c, WhiteBalanceColorGainRedValue, UEyeIntValueSetting.WhiteBalanceColorGainRedValue);
                UpdateSetting(c, WhiteBalanceColorGainGreenValue, UEyeIntValueSetting.WhiteBalanceColorGainGreenValue);
                UpdateSetting(c, WhiteBalanceColorGainBlueValue, UEyeIntValueSetting.WhiteBalanceColorGainBlueValue);

                UpdateSetting(c, MasterGainValue, UEyeIntValueSetting.MasterGainValue);

                UpdateSetting(c, Sharpness, UEyeIntValueSetting.Gamma);

                UpdateSetting(c, RegionHeightValue, UEyeUIntValueSetting.RegionHeight);
                UpdateSetting(c, RegionWidthValue, UEyeUIntValueSetting.RegionWidth);
                UpdateSetting(c, RegionXValue, UEyeUIntValueSetting.RegionX);
                UpdateSetting(c, RegionYValue, UEyeUIntValueSetting.RegionY);



            }
            catch (VideoException e)
            {
                // A VideoException from any read ends the pass early. Entries after the failing
                // one keep their previous values, and the error is only logged.
                Services.Logging.Log.VM.Warn(e);
            }
        }

        #region IHandleValueChangedHandler<uint, UEyeUIntValueSetting>

        /// <summary>
        /// Region values go only into SettingsUEye; no configurator call is made here, and the
        /// ApplyROICommand path is what reopens the device.
        /// </summary>
        public void ValueChanged(uint v, UEyeUIntValueSetting s, bool updating)
        {
            // Calls marked as updating are dropped, and every overload makes this same check
            // before touching the camera or the settings.
            if(updating)
                return;
            UpdateSettings(s, v);
            Update(updating);
        }

        /// <summary>
        /// The order is camera first, then SettingsUEye, then a reload, so the entry ends up
        /// showing the value read back from the configurator, clamped to its reported range.
        /// </summary>
        public void ValueChanged(double v, UEyeDoubleSettingValue s, bool updating)
        {
            if (updating)
                return;

            ((IUEyeConfigurator)_videoDevice.GetConfig())
                .SetDoubleSettingValue(s, v);

            UpdateSettings(s, v);
            Update(updating);
        }

        /// <summary>
        /// This follows the same steps as the double overload, through SetIntSettingValue.
        /// </summary>
        public void ValueChanged(int v, UEyeIntValueSetting s, bool updating)
        {
            if (updating)
                return;

            ((IUEyeConfigurator)_videoDevice.GetConfig())
                .SetIntSettingValue(s, v);

            UpdateSettings(s, v);
            Update(updating);
        }

        /// <summary>
        /// A mode change also matters for Update, because Update recomputes which value entries are
        /// enabled from the mode values.
        /// </summary>
        public void ValueChanged(string v, UEyeModeValueSetting s, bool updating)
        {
            if (updating)
                return;

            ((IUEyeConfigurator)_videoDevice.GetConfig())
                .SetModeValue(s, v);

            UpdateSettings(s, v);
            Update(updating);
        }

        /// <summary>
        /// Maps a region key to its SettingsUEye property; any other key throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateSettings(UEyeUIntValueSetting setting, uint value)
        {
            switch (setting)
            {
                case UEyeUIntValueSetting.RegionHeight:
                    _videoSource.SettingsUEye.RegionHeight = value;
                    break;
                case UEyeUIntValueSetting.RegionWidth:
                    _videoSource.SettingsUEye.RegionWidth = value;
                    break;
                case UEyeUIntValueSetting.RegionX:
                    _videoSource.SettingsUEye.RegionX = value;
                    break;
                case UEyeUIntValueSetting.RegionY:
                    _videoSource.SettingsUEye.RegionY = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(setting));
            }
        }

        /// <summary>
        /// Maps the three double keys to SettingsUEye; an unlisted key throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateSettings(UEyeDoubleSettingValue setting, double value)
        {
            switch (setting)
            {
                case UEyeDoubleSettingValue.FrameRate:
                    _videoSource.SettingsUEye.FrameRate = value;
                    break;
                case UEyeDoubleSettingValue.Exposure:
                    _videoSource.SettingsUEye.ExposureValue = value;
                    break;
                case UEyeDoubleSettingValue.ExposureAutoMax:
                    _videoSource.SettingsUEye.ExposureAutoMax = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(setting));
            }
        }

        /// <summary>
        /// Maps each mode key to its string property in SettingsUEye; an unlisted key throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateSettings(UEyeModeValueSetting setting, string value)
        {
            switch (setting)
            {
                case UEyeModeValueSetting.Exposure:
                    _videoSource.SettingsUEye.ExposureMode = value;
                    break;
                case UEyeModeValueSetting.FrameRate:
                    _videoSource.SettingsUEye.FrameRateMode = value;
                    break;
                case UEyeModeValueSetting.MasterGain:
                    _videoSource.SettingsUEye.MasterGainMode = value;
                    break;
                case UEyeModeValueSetting.WhiteBalance:
                    _videoSource.SettingsUEye.WhiteBalanceMode = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(setting));
            }
        }

        /// <summary>
        /// Maps each int key to a SettingsUEye property; an unlisted key throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateSettings(UEyeIntValueSetting setting, int value)
        {
            switch (setting)
            {
                case UEyeIntValueSetting.PixelClock:
                    _videoSource.SettingsUEye.PixelClock = value;
                    break;
                case UEyeIntValueSetting.MasterGainValue:
                    _videoSource.SettingsUEye.MasterGainValue = value;
                    break;
                case UEyeIntValueSetting.WhiteBalanceRedOffset:
                    _videoSource.SettingsUEye.AutoWhiteBalanceRedOffset = value;
                    break;
                case UEyeIntValueSetting.WhiteBalanceBlueOffset:
                    _videoSource.SettingsUEye.AutoWhiteBalanceBlueOffset = value;
                    break;
                case UEyeIntValueSetting.WhiteBalanceColorGainRedValue:
                    _videoSource.SettingsUEye.WhiteBalanceColorGainRedValue = value;
                    break;
                case UEyeIntValueSetting.WhiteBalanceColorGainGreenValue:
                    _videoSource.SettingsUEye.WhiteBalanceColorGainGreenValue = value;
                    break;
                case UEyeIntValueSetting.WhiteBalanceColorGainBlueValue:
                    _videoSource.SettingsUEye.WhiteBalanceColorGainBlueValue = value;
                    break;
                case UEyeIntValueSetting.Gamma:
                    _videoSource.SettingsUEye.EdgeEnhancement = value;
                    break;
                case UEyeIntValueSetting.EdgeEnhancement:
                    _videoSource.SettingsUEye.EdgeEnhancement = value;
                    break;
                case UEyeIntValueSetting.BrightnessAutoReference:
                    _videoSource.SettingsUEye.BrightnessAutoReference = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(setting));
            }
        }
        #endregion

        #region Create...

        /// <summary>
        /// These factories fix the entry's key type, and that type decides which ValueChanged
        /// overload the entry calls back.
        /// </summary>
        private SettingsEntryListValueVM<string> CreateListVM(UEyeModeValueSetting setting) => new SettingsEntryListValueVM<string, UEyeModeValueSetting>(this, setting);
        private SettingsEntryMinMaxValueVM<int> CreateValueVM(UEyeIntValueSetting setting) => new SettingsEntryMinMaxValueVM<int, UEyeIntValueSetting>(this, setting);
        private SettingsEntryMinMaxValueVM<uint> CreateValueVM(UEyeUIntValueSetting setting) => new SettingsEntryMinMaxValueVM<uint, UEyeUIntValueSetting>(this, setting);
        private SettingsEntryMinMaxValueVM<double> CreateValueVM(UEyeDoubleSettingValue setting) => new SettingsEntryMinMaxValueVM<double, UEyeDoubleSettingValue>(this, setting);

        #endregion

        /// <summary>
        /// Enablement rests on exact string matches with the mode names. For example, an
        /// ExposureMode of "Auto" disables ExposureValue and PixelClock and enables
        /// ExposureAutoMax. Any value other than "Manual", including null, enables ExposureAutoMax.
        /// </summary>
        private void UpdateSettingsStates()
        {
            FrameRateValue.Enabled = FrameRateMode.Value == "Manual";
            ExposureValue.Enabled = ExposureMode.Value == "Manual";
            ExposureAutoMax.Enabled = ExposureMode.Value != "Manual";
            PixelClock.Enabled = ExposureMode.Value == "Manual";
            
            // White balance
            WhiteBalanceColorGainRedValue.Enabled = WhiteBalanceMode.Value == "Manual";
            WhiteBalanceColorGainGreenValue.Enabled = WhiteBalanceMode.Value == "Manual";
            WhiteBalanceColorGainBlueValue.Enabled = WhiteBalanceMode.Value == "Manual";

            // The offsets are enabled only for "Auto" and the colour gains only for "Manual", so
            // any other white-balance mode disables all five white-balance entries.
            AutoWhiteBalanceRedOffset.Enabled = WhiteBalanceMode.Value == "Auto";
            AutoWhiteBalanceBlueOffset.Enabled = WhiteBalanceMode.Value == "Auto";

            MasterGainValue.Enabled = MasterGainMode.Value == "Manual";
        }

        #region Command Actions

        /// <summary>
        /// Reopens the device and then starts the search action on the configurator fetched after
        /// the reopen. Because this is async void, the command caller does not wait. An open
        /// failure shows a dialog; any other exception shows a dialog and is rethrown onto the
        /// captured context.
        /// </summary>
        private async void CalculateMaximumPixelClock()
        {
            try
            {
                // Close is awaited before Open, so the two never overlap.
                await _videoDevice.CloseAsync();
                await _videoDevice.OpenAsync();
                ((IUEyeConfigurator)_videoDevice.GetConfig())
                    .StartAction(UEyeActionSetting.FindMaximumPixelClock);
            }
            catch (VideoException e) when(e.ErrorType == MelraLin.MotionCatalyst.DomainModel.Video.VideoErrorEnum.VideoDeviceOpenFailed)
            {
                MessageDialog.Current.ShowErrorDialog("Failure during pixel clock calculation",
                    "Failed to open camera");
            }
            catch (Exception)
            {
                MessageDialog.Current.ShowErrorDialog("Failure during pixel clock calculation",
                    "Failed to calculate maximum pixel clock, unknown error.");
                throw;
            }
        }

        #endregion

        #region Update Settings

        /// <summary>
        /// The allowed list is read before the value, so the entry already offers the value it is
        /// given. The callback then copies that value into SettingsUEye.
        /// </summary>
        private void UpdateSetting(IUEyeConfigurator config, SettingsEntryListValueVM<string> vm, UEyeModeValueSetting setting, Action<string> updateSettingsFunc)
        {
            // A refresh already running for this entry is skipped. Updating is cleared in finally,
            // so a read that throws cannot leave the entry marked as updating.
            if(vm.Updating)
                return;
            vm.Updating = true;
            try
            {
                var values = config.GetModeValueRange(setting);
                vm.AvailableValues = values;
                var v = config.GetModeValue(setting);
                vm.Value = v;
                updateSettingsFunc(v);

            }
            finally
            {
                vm.Updating = false;
            }
        }

        /// <summary>
        /// Min, Max and Increment are taken from the reported range, and the value is clamped into
        /// it. For example, a range of 0 to 100 and a camera value of 120 show 100.
        /// </summary>
        private void UpdateSetting(IUEyeConfigurator config, SettingsEntryMinMaxValueVM<double> vm, UEyeDoubleSettingValue setting)
        {
            if (vm.Updating)
                return;
            vm.Updating = true;
            try
            {
                var r = config.GetDoubleSettingRange(setting);
                vm.Max = r.Max;
                vm.Min = r.Min;
                vm.Increment = r.Inc;

                var v = config.GetDoubleSettingValue(setting);

                vm.Value = v.Clamp(r.Min, r.Max);
            }
            finally
            {
                vm.Updating = false;
            }
        }
        
        private void UpdateSetting(IUEyeConfigurator config, SettingsEntryMinMaxValueVM<uint> vm, UEyeUIntValueSetting setting)
        {
            if (vm.Updating)
                return;
            vm.Updating = true;
            try
            {
                var r = config.GetUIntSettingRange(setting);
                vm.Max = r.Max;
                vm.Min = r.Min;
                vm.Increment = r.Inc;
                // "D" is the standard decimal integer format, so these unsigned values show
                // without decimals.
                vm.FormatString = "D";

                var v = config.GetUIntSettingValue(setting);
                // A width or height of 0 is replaced by the range maximum before clamping; for
                // example, 0 with a maximum of 1280 shows 1280. X and Y keep 0.
                if (v == 0)
                {
                    if (setting == UEyeUIntValueSetting.RegionHeight ||
                        setting == UEyeUIntValueSetting.RegionWidth)
                    {
                        v = r.Max;
                    }
                }

                vm.Value = v.Clamp(r.Min, r.Max);
            }
            finally
            {
                vm.Updating = false;
            }
        }

        /// <summary>
        /// These are the same steps as the double overload, using the int range and value getters.
        /// </summary>
        private void UpdateSetting(IUEyeConfigurator config, SettingsEntryMinMaxValueVM<int> vm, UEyeIntValueSetting setting)
        {
            if (vm.Updating)
                return;
            vm.Updating = true;
            try
            {
                var r = config.GetIntSettingRange(setting);
                vm.Max = r.Max;
                vm.Min = r.Min;
                vm.Increment = r.Inc;

                var v = config.GetIntSettingValue(setting);

                vm.Value = v.Clamp(r.Min, r.Max);
            }
            finally
            {
                vm.Updating = false;
            }
        }

        #endregion

        #region Apply ROI
        
        /// <summary>
        /// If the device is open, this closes and reopens it and, only if it was buffering before,
        /// calls RestartAsync with 750 ms. A closed device is left alone. Afterwards the entries
        /// are always refreshed, whether or not the reopen succeeded.
        /// </summary>
        private async void ApplyROIAsync()
        {
            try
            {
                if (_videoDevice.IsOpen)
                {
                    // This is read before closing, so the restart decision uses the state from
                    // before the reopen.
                    var restart = _videoDevice.IsBuffering;
                    await _videoDevice.CloseAsync();
                    await _videoDevice.OpenAsync();
                    if (restart)
                    {
                        await _videoDevice.RestartAsync(750.ms());
                    }
                }
            }
            catch (VideoException e)
            {
                // A VideoException is logged and reported through the messenger as a dialog
                // message instead of being rethrown.
                Services.Logging.Log.VM.Warn(e, "Failed");
                Messenger.Default.Send(new Model.Interfaces.Messages.TelnoRenDialogMessage("Failed to set ROI",
                    "Failed to set the configured ROI"));
            }

            // Refresh region values...
            Update();
        }

        #endregion

        /// <summary>
        /// Lets Dispose run its body only once.
        /// </summary>
        private bool _isDisposed;
        private ICommand _findMaximumPixelClockCommand;
        private ICommand _applyROICommand;


    }
}
