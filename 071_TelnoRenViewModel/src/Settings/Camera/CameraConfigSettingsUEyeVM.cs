/*
 * Connects a uEye camera's live configuration to a set of editable settings entries and keeps the
 * two in step. The constructor builds one entry per camera setting and passes each this object and
 * its setting key. It also starts a subscription, driven by the device's IsOpen value and a timer,
 * that calls Update on the main thread. Update reads ranges and current values from the device's
 * IUEyeConfigurator into the entries, with each entry's Updating flag raised meanwhile. Edits come
 * back through the ValueChanged overloads, which write to the device (except region values), copy
 * the value into the video source's SettingsUEye and refresh. Two commands reopen the device, one
 * to start pixel clock auto calculation and one to apply the region of interest, and Dispose ends
 * the subscription.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.IDS;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.Utilities;
using VideoSourceUEye = MelraLin.Collect.Core.Video.VideoSourceUEye;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace TelnoRen.ViewModel.Settings.Camera
{
    public sealed class CameraConfigSettingsUEyeVM
        : ReactiveObject,
          ICameraSettingsEntryUEyeConfigVM,
          IDisposable,
          ICameraRoiSettingsVM,
          IHandleValueChangedHandler<string, UEyeModeValueSetting>,
          IHandleValueChangedHandler<int, UEyeIntValueSetting>,
          IHandleValueChangedHandler<double, UEyeDoubleSettingValue>,
          IHandleValueChangedHandler<uint, UEyeUIntValueSetting>
    {
        private readonly IVideoDevice _videoDevice;
        /// <summary>
        /// Holds the same object passed to the constructor, cast to the uEye type so SettingsUEye
        /// can be written; a video source of another type makes the constructor throw
        /// InvalidCastException.
        /// </summary>
        private readonly VideoSourceUEye _videoSource;
        private ICommand _findMaximumPixelClockCommand;
        /// <summary>
        /// Owns the IsOpen/timer subscription; Dispose releases it so Update stops being scheduled.
        /// </summary>
        private readonly DisposableGroup _sub = new DisposableGroup();
        /// <summary>
        /// Set once Dispose has run, so later Dispose calls return without touching _sub again.
        /// </summary>
        private bool _isDisposed;
        private readonly IMessageDialogService _messageDialogService;
        private ICommand _applyROICommand;

        /// <summary>
        /// The device, the video source and the dialog service must be ready before construction
        /// ends, because the subscription made at the end can call Update straight away.
        /// </summary>
        public CameraConfigSettingsUEyeVM(IVideoDevice videoDevice, global::MelraLin.Collect.Core.Video.VideoSource videoSource, IMessageDialogService messageDialogService)
        {
            {
                _messageDialogService = messageDialogService;
                _videoDevice = videoDevice;
                _videoSource = (VideoSourceUEye)videoSource;

                // Each entry gets this instance, which implements the value-changed handler
                // interfaces for string, int, double and uint, along with the key that selects the
                // device setting it stands for.
                PixelClock = CreateValueVM(UEyeIntValueSetting.PixelClockValue);
                ExposureMode = CreateListVM(UEyeModeValueSetting.ExposureMode);
                ExposureValue = CreateValueVM(UEyeDoubleSettingValue.ExposureValue);
                ExposureAutoMax = CreateValueVM(UEyeDoubleSettingValue.ExposureAutoMax);
                BrightnessAutoReference = CreateValueVM(UEyeIntValueSetting.BrightnessAutoReference);
                FrameRateMode = CreateListVM(UEyeModeValueSetting.FrameRateMode);
                FrameRateValue = CreateValueVM(UEyeDoubleSettingValue.FrameRateValue);
                WhiteBalanceMode = CreateListVM(UEyeModeValueSetting.WhiteBalanceMode);
                AutoWhiteBalanceRedOffset = CreateValueVM(UEyeIntValueSetting.AutoWhiteBalanceRedOffset);
                AutoWhiteBalanceBlueOffset = CreateValueVM(UEyeIntValueSetting.AutoWhiteBalanceBlueOffset);
                WhiteBalanceColorGainRedValue = CreateValueVM(UEyeIntValueSetting.WhiteBalanceColorGainRedValue);
                WhiteBalanceColorGainGreenValue = CreateValueVM(UEyeIntValueSetting.WhiteBalanceColorGainGreenValue);
                WhiteBalanceColorGainBlueValue = CreateValueVM(UEyeIntValueSetting.WhiteBalanceColorGainBlueValue);

                MasterGainMode = CreateListVM(UEyeModeValueSetting.MasterGainMode);
                MasterGainValue = CreateValueVM(UEyeIntValueSetting.MasterGainValue);

                Sharpness = CreateValueVM(UEyeIntValueSetting.EdgeEnhancement);

                RegionXValue = CreateValueVM(UEyeUIntValueSetting.RegionX);
                RegionYValue = CreateValueVM(UEyeUIntValueSetting.RegionY);
                RegionWidthValue = CreateValueVM(UEyeUIntValueSetting.RegionWidth);
                RegionHeightValue = CreateValueVM(UEyeUIntValueSetting.RegionHeight);

                // Per their names these are the timer's first delay (none) and its repeat interval
                // (one second).
                var delayTime = 0.s();
                var intervalTime = 1.s();
                // The IsOpen stream is passed through SwitchIf with a timer that first fires after
                // delayTime and then every intervalTime. Each resulting tick runs Update on the
                // main thread scheduler, because Update assigns entry properties the view is bound
                // to.
                _sub.Add(videoDevice.WhenAnyValue(v => v.IsOpen)
                    .SwitchIf(() => Observable.Timer(delayTime, intervalTime))
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .Subscribe(_ => Update()));
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The flag is set in finally, so even if disposing the subscription throws, a second
            // Dispose call returns early instead of trying again.
            try
            {
                _sub.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Category comes from System.ComponentModel and groups entries in views that read that
        /// attribute; the values here give the group headings.
        /// </summary>
        [Category("Frame Rate")]
        public SettingsEntryIntVM PixelClock {get;}

        [Category("Frame Rate")]
        public SettingsEntryEnumerationVM FrameRateMode {get;}

        [Category("Frame Rate")]
        public SettingsEntryDoubleVM FrameRateValue {get;}

        [Category("Exposure")]
        public SettingsEntryEnumerationVM ExposureMode {get;}

        [Category("Exposure")]
        public SettingsEntryDoubleVM ExposureValue {get;}

        [Category("Exposure")]
        public SettingsEntryDoubleVM ExposureAutoMax {get;}

        [Category("Exposure")]
        public SettingsEntryIntVM BrightnessAutoReference {get; set;}

        [Category("White Balance")]
        public SettingsEntryEnumerationVM WhiteBalanceMode {get;}

        [Category("White Balance")]
        public SettingsEntryIntVM AutoWhiteBalanceRedOffset {get;}

        [Category("White Balance")]
        public SettingsEntryIntVM AutoWhiteBalanceBlueOffset {get;}

        [Category("White Balance")]
        public SettingsEntryIntVM WhiteBalanceColorGainRedValue {get;}

        [Category("White Balance")]
        public SettingsEntryIntVM WhiteBalanceColorGainGreenValue {get;}

        [Category("White Balance")]
        public SettingsEntryIntVM WhiteBalanceColorGainBlueValue {get;}

        [Category("Gain")]
        public SettingsEntryEnumerationVM MasterGainMode {get;}

        [Category("Gain")]
        public SettingsEntryIntVM MasterGainValue {get;}

        [Category("Filtering")]
        public SettingsEntryIntVM Sharpness {get;}

        [Category("Region of Interest")]
        public SettingsEntryUIntVM RegionXValue {get;}

        [Category("Region of Interest")]
        public SettingsEntryUIntVM RegionYValue {get;}

        [Category("Region of Interest")]
        public SettingsEntryUIntVM RegionWidthValue {get;}

        [Category("Region of Interest")]
        public SettingsEntryUIntVM RegionHeightValue {get;}

        /// <summary>
        /// Created lazily on first read and cached. The lambda discards ApplyROIAsync's async void
        /// call, so the command completes at once while the reopen goes on; errors are handled
        /// inside that method.
        /// </summary>
        public ICommand ApplyROICommand => _applyROICommand ?? (_applyROICommand = ReactiveCommand.Create(() => {ApplyROIAsync();}));

        /// <summary>
        /// Lazily created and cached like ApplyROICommand; CalculateMaximumPixelClock is async void
        /// and catches its own errors.
        /// </summary>
        public ICommand FindMaximumPixelClockCommand => _findMaximumPixelClockCommand ?? (_findMaximumPixelClockCommand = ReactiveCommand.Create(CalculateMaximumPixelClock));

        /// <summary>
        /// The update flag only cuts the refresh short: when true, just the enabled states are
        /// recomputed. Otherwise, if the device is closed, it also stops after that. With an open
        /// device every entry is reloaded from the configurator.
        /// </summary>
        private void Update(bool update = false)
        {
            try
            {
                // Runs first, so enabled states come from the mode values the entries hold now,
                // before this call reloads the modes from the device.
                UpdateSettingsStates();
                if (update)
                {
                    return;
                }

                if (!_videoDevice.IsOpen)
                {
                    return;
                }

                // Fetched once and shared by every UpdateSetting call below.
                var configIds = (IUEyeConfigurator) _videoDevice.GetConfig(); 

                // Modes are the only settings whose read-back is also copied into SettingsUEye.
                // The numeric overloads below only fill the entry.
                UpdateSetting(configIds, ExposureMode, UEyeModeValueSetting.ExposureMode, a => {_videoSource.SettingsUEye.ExposureMode = a;});
                UpdateSetting(configIds, FrameRateMode, UEyeModeValueSetting.FrameRateMode, a => {_videoSource.SettingsUEye.FrameRateMode = a;});
                UpdateSetting(configIds, WhiteBalanceMode, UEyeModeValueSetting.WhiteBalanceMode, a => {_videoSource.SettingsUEye.WhiteBalanceMode = a;});
                UpdateSetting(configIds, MasterGainMode, UEyeModeValueSetting.MasterGainMode, a => {_videoSource.SettingsUEye.MasterGainMode = a;});
                
                UpdateSetting(configIds, PixelClock, UEyeIntValueSetting.PixelClockValue);
                UpdateSetting(configIds, ExposureValue, UEyeDoubleSettingValue.ExposureValue);
                UpdateSetting(configIds, ExposureAutoMax, UEyeDoubleSettingValue.ExposureAutoMax);
                UpdateSetting(configIds, BrightnessAutoReference, UEyeIntValueSetting.BrightnessAutoReference);
                UpdateSetting(configIds, FrameRateValue, UEyeDoubleSettingValue.FrameRateValue);
                UpdateSetting(configIds, AutoWhiteBalanceBlueOffset, UEyeIntValueSetting.AutoWhiteBalanceBlueOffset);
                UpdateSetting(configIds, AutoWhiteBalanceRedOffset, UEyeIntValueSetting.AutoWhiteBalanceRedOffset);
                UpdateSetting(configIds, WhiteBalanceColorGainRedValue, UEyeIntValueSetting.WhiteBalanceColorGainRedValue);
                UpdateSetting(configIds, WhiteBalanceColorGainGreenValue, UEyeIntValueSetting.WhiteBalanceColorGainGreenValue);
                UpdateSetting(configIds, WhiteBalanceColorGainBlueValue, UEyeIntValueSetting.WhiteBalanceColorGainBlueValue);
                UpdateSetting(configIds, MasterGainValue, UEyeIntValueSetting.MasterGainValue);
                UpdateSetting(configIds, Sharpness, UEyeIntValueSetting.EdgeEnhancement);
                UpdateSetting(configIds, RegionHeightValue, UEyeUIntValueSetting.RegionHeight);
                UpdateSetting(configIds, RegionWidthValue, UEyeUIntValueSetting.RegionWidth);
                UpdateSetting(configIds, RegionXValue, UEyeUIntValueSetting.RegionX);
                UpdateSetting(configIds, RegionYValue, UEyeUIntValueSetting.RegionY);
            }
            catch (VideoException e)
            {
                Log.VM.Warn(e);
            }
        }

        /// <summary>
        /// Region values are stored only in SettingsUEye; unlike the other overloads nothing is
        /// written to the device here. ApplyROIAsync reopens the device afterwards.
        /// </summary>
        public void ValueChanged(uint v, UEyeUIntValueSetting s, bool updating)
        {
            // When updating is true the call returns at once, so neither the device nor
            // SettingsUEye is touched.
            if (updating)
            {
                return;
            }
            UpdateSettings(s, v);
            // updating is always false at this point, so this is a full refresh that re-reads the
            // device and shows the value it actually kept.
            Update(updating);
        }
        /// <summary>
        /// Writes to the device first, then records the value in SettingsUEye, then refreshes. If
        /// the device write throws, SettingsUEye is left unchanged.
        /// </summary>
        public void ValueChanged(double v, UEyeDoubleSettingValue s, bool updating)
        {
            if (updating)
            {
                return;
            }
            ((IUEyeConfigurator) _videoDevice.GetConfig()).SetDoubleSettingValue(s, v);
            // Stores the value as given, not the one the device ends up reporting; the refresh
            // that follows only updates the entry.
            UpdateSettings(s, v);
            Update(updating);
        }
        public void ValueChanged(int v, UEyeIntValueSetting s, bool updating)
        {
            if (updating)
            {
                return;
            }
            ((IUEyeConfigurator) _videoDevice.GetConfig()).SetIntSettingValue(s, v);
            // Same order as the double overload: device, then SettingsUEye, then refresh.
            UpdateSettings(s, v);
            Update(updating);
        }
        public void ValueChanged(string v, UEyeModeValueSetting s, bool updating)
        {
            if (updating)
            {
                return;
            }
            ((IUEyeConfigurator) _videoDevice.GetConfig()).SetModeValue(s, v);
            // Mode values are recorded both here and again by Update's read-back through the mode
            // UpdateSetting overload.
            UpdateSettings(s, v);
            Update(updating);
        }

        /// <summary>
        /// Maps each region key to its SettingsUEye property. Any other key throws
        /// ArgumentOutOfRangeException, so a new enum member needs a case here before it can be
        /// edited.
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
        /// FrameRateValue is stored in the property named FrameRate. Unlisted keys throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateSettings(UEyeDoubleSettingValue setting, double value)
        {
            switch (setting)
            {
                case UEyeDoubleSettingValue.FrameRateValue:
                    _videoSource.SettingsUEye.FrameRate = value;
                    break;
                case UEyeDoubleSettingValue.ExposureValue:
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
        /// Unlisted mode keys throw ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateSettings(UEyeModeValueSetting setting, string value)
        {
             switch (setting)
            {
                case UEyeModeValueSetting.ExposureMode:
                    _videoSource.SettingsUEye.ExposureMode = value;
                    break;
                case UEyeModeValueSetting.FrameRateMode:
                    _videoSource.SettingsUEye.FrameRateMode = value;
                    break;
                case UEyeModeValueSetting.MasterGainMode:
                    _videoSource.SettingsUEye.MasterGainMode = value;
                    break;
                case UEyeModeValueSetting.WhiteBalanceMode:
                    _videoSource.SettingsUEye.WhiteBalanceMode = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(setting));
            }
        }

        /// <summary>
        /// Covers all nine int keys used by the constructor. Any other key throws
        /// ArgumentOutOfRangeException after the device has already been written in ValueChanged.
        /// </summary>
        private void UpdateSettings(UEyeIntValueSetting setting, int value)
        {
            switch (setting)
            {
                case UEyeIntValueSetting.PixelClockValue:
                    _videoSource.SettingsUEye.PixelClock = value;
                    break;
                case UEyeIntValueSetting.MasterGainValue:
                    _videoSource.SettingsUEye.MasterGainValue = value;
                    break;
                case UEyeIntValueSetting.AutoWhiteBalanceRedOffset:
                    _videoSource.SettingsUEye.AutoWhiteBalanceRedOffset = value;
                    break;
                case UEyeIntValueSetting.AutoWhiteBalanceBlueOffset:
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

        /// <summary>
        /// Returns the generic entry type; the properties store it as the non-generic
        /// SettingsEntryEnumerationVM it can be assigned to.
        /// </summary>
        private SettingsEntryEnumerationVM<UEyeModeValueSetting> CreateListVM(UEyeModeValueSetting setting)
        {
            return new SettingsEntryEnumerationVM<UEyeModeValueSetting>(this, setting);
        }

        private SettingsEntryIntVM<UEyeIntValueSetting> CreateValueVM(UEyeIntValueSetting setting)
        {
            return new SettingsEntryIntVM<UEyeIntValueSetting>(this, setting);
        }
        
        private SettingsEntryUIntVM<UEyeUIntValueSetting> CreateValueVM(UEyeUIntValueSetting setting)
        {
            return new SettingsEntryUIntVM<UEyeUIntValueSetting>(this, setting);
        }

        private SettingsEntryDoubleVM<UEyeDoubleSettingValue> CreateValueVM(UEyeDoubleSettingValue setting)
        {
            return new SettingsEntryDoubleVM<UEyeDoubleSettingValue>(this, setting);
        }

        /// <summary>
        /// Uses ordinal string comparison on the mode text. Example: ExposureMode "Manual" enables
        /// ExposureValue and PixelClock and disables ExposureAutoMax. A WhiteBalanceMode that is
        /// neither "Manual" nor "Auto" disables all five white balance entries. A null mode counts
        /// as not "Manual".
        /// </summary>
        private void UpdateSettingsStates()
        {
            FrameRateValue.Enabled = FrameRateMode.Value == "Manual";
            ExposureValue.Enabled = ExposureMode.Value == "Manual";
            ExposureAutoMax.Enabled = ExposureMode.Value != "Manual";
            PixelClock.Enabled = ExposureMode.Value == "Manual";
            WhiteBalanceColorGainRedValue.Enabled = WhiteBalanceMode.Value == "Manual";
            WhiteBalanceColorGainGreenValue.Enabled = WhiteBalanceMode.Value == "Manual";
            WhiteBalanceColorGainBlueValue.Enabled = WhiteBalanceMode.Value == "Manual";
            AutoWhiteBalanceRedOffset.Enabled = WhiteBalanceMode.Value == "Auto";
            AutoWhiteBalanceBlueOffset.Enabled = WhiteBalanceMode.Value == "Auto"; 
            MasterGainValue.Enabled = MasterGainMode.Value == "Manual";
        }

        /// <summary>
        /// async void, so every exception is caught here; otherwise it would surface on the
        /// synchronization context. The device is closed and reopened before the auto calculation
        /// action is started on the fresh configurator.
        /// </summary>
        private async void CalculateMaximumPixelClock()
        {
            try
            {
                await _videoDevice.CloseAsync();
                await _videoDevice.OpenAsync();
                ((IUEyeConfigurator)_videoDevice.GetConfig()).StartAction(UEyeActionSetting.StartPixelClockAutoCalculation);
            }
            catch (VideoException e) when (e.ErrorType == VideoErrorEnum.CannotOpen)
            {
                _messageDialogService.ShowErrorDialog("Failure during pixel clock calculation", "Failed to open camera");
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed to calculate the maximum pixel clock");
                _messageDialogService.ShowErrorDialog("Failure during pixel clock calculation",
                    "Failed to calculate maximum pixel clock, unknown error.");
            }
        }

        /// <summary>
        /// Returns at once if the entry is already being filled, so a nested refresh cannot
        /// overwrite it halfway. Updating is reset in finally even if a configurator call throws.
        /// </summary>
        void UpdateSetting(IUEyeConfigurator config, SettingsEntryEnumerationVM vm, UEyeModeValueSetting setting, Action<string> updateSettingsFunc)
        {
            if (vm.Updating)
            {
                return;
            }

            vm.Updating = true;
            try
            {
                // Assigns the list of allowed modes before the value, so the entry already holds
                // the current choices when its value changes.
                var enums = config.GetModeValueRange(setting);
                vm.AvailableValues = enums;

                string val = config.GetModeValue(setting);
                vm.Value = val;
                // Copies the device's mode into SettingsUEye, so a mode changed on the device is
                // recorded there as well.
                updateSettingsFunc(val);
            }
            finally
            {
                vm.Updating = false;
            }
        }
        void UpdateSetting(IUEyeConfigurator config, SettingsEntryDoubleVM vm, UEyeDoubleSettingValue setting)
        {
            if (vm.Updating)
            {
                return;
            }

            vm.Updating = true;
            try
            {
                // Max is assigned before Min and the value is clamped to the range. Example: range
                // 1..100 with the device reporting 120 shows 100; the device itself keeps 120.
                MinMaxIncValue<double> range = config.GetDoubleSettingRange(setting);
                vm.Max = range.Max;
                vm.Min = range.Min;
                vm.Increment = range.Inc;

                double val = config.GetDoubleSettingValue(setting);
                vm.Value = val.Clamp(range.Min, range.Max);
            }
            finally
            {
                vm.Updating = false;
            }
        }

        void UpdateSetting(IUEyeConfigurator config, SettingsEntryUIntVM vm, UEyeUIntValueSetting setting)
        {
            if (vm.Updating)
            {
                return;
            }

            vm.Updating = true;
            try
            {
                var range = config.GetUIntSettingRange(setting);
                vm.Max = range.Max;
                vm.Min = range.Min;
                vm.Increment = range.Inc;
                // Format "D" shows the value as a plain integer with no decimals.
                vm.FormatString = "D";

                uint val = config.GetUIntSettingValue(setting);

                // Set ROI height and width to max value if not configured
                if (val == 0 && (setting == UEyeUIntValueSetting.RegionHeight ||
                                 setting == UEyeUIntValueSetting.RegionWidth))
                {
                    val = range.Max;
                }

                // The clamp runs after the substitution, so a replaced value already lies within
                // range.
                vm.Value = val.Clamp(range.Min, range.Max);
            }
            finally
            {
                vm.Updating = false;
            }
        }

        void UpdateSetting(IUEyeConfigurator config, SettingsEntryIntVM vm, UEyeIntValueSetting setting)
        {
            if (vm.Updating)
            {
                return;
            }

            vm.Updating = true;
            try
            {
                var range = config.GetIntSettingRange(setting);
                vm.Max = range.Max;
                vm.Min = range.Min;
                vm.Increment = range.Inc;

                int val = config.GetIntSettingValue(setting);
                // Clamped like the double overload; only the shown value is adjusted, not the
                // device.
                vm.Value = val.Clamp(range.Min, range.Max);
            }
            finally
            {
                vm.Updating = false;
            }
        }

        /// <summary>
        /// Reopens an open device; a closed device is left closed. IsBuffering is read before
        /// closing so acquisition can be restarted, using a 750 ms argument, only if it was
        /// running.
        /// </summary>
        private async void ApplyROIAsync()
        {
            try
            {
                if (_videoDevice.IsOpen)
                {
                    var started = _videoDevice.IsBuffering;
                    await _videoDevice.CloseAsync();
                    await _videoDevice.OpenAsync();

                    if (started)
                    {
                        await _videoDevice.RestartAsync(750.ms());
                    }
                }
            }
            catch (VideoException e)
            {
                Log.VM.Warn(e, "Failed to apply the ROI");
                ShowApplyRoiFailed();
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed to apply the ROI with an unexpected error");
                ShowApplyRoiFailed();
            }

            // Runs whether or not the reopen succeeded, in its own try, so the entries reflect the
            // device's current state. A failure in the refresh is logged and never escapes the
            // async void method.
            try
            {
                Update();
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed to refresh the camera settings after applying the ROI");
            }
        }

        /// <summary>
        /// Reported through the messenger rather than the injected dialog service, so this failure
        /// is shown by whichever receiver handles TelnoRenDialogMessage.
        /// </summary>
        private static void ShowApplyRoiFailed()
        {
            Messenger.Default.Send(
                new TelnoRenDialogMessage(
                    "Failed to set ROI",
                    "Failed to set the configured ROI",
                    MessageBoxButton.OK,
                    MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum.Error));
        }
    }
}
