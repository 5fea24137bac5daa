/*
 * Exposes a GigE camera's settings as entry view models and keeps them in step with the device.
 * The constructor builds one entry per setting, each given a setting key and this object as its
 * change handler, then subscribes to the device's IsOpen through SwitchIf and Observable.Timer so
 * that Update runs on each emission. When an entry reports a change, ValueChanged first copies the
 * value into the source's settings object; unless the change is flagged as updating, it also
 * writes it to the device configurator and refreshes every entry. Update reads availability, range
 * and current value back from the configurator into each entry, and Dispose ends the subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.PvApi;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    // ReSharper disable once InconsistentNaming
    public class CameraConfigSettingsProsilicaVM :
        ViewModelBase,
        ICameraSettingsEntryProsilicaConfigVM,
        IDisposable,
        ICameraRoiSettingsVM,
        IHandleValueChangedHandler<string, ProsilicaModeValueSetting>,
        IHandleValueChangedHandler<uint, ProsilicaUIntValueSetting>,
        IHandleValueChangedHandler<float, ProsilicaFloatValueSetting>
    {
        /// <summary>
        /// Holds the IsOpen/timer subscription so that Dispose can end all periodic refreshes at
        /// once.
        /// </summary>
        private readonly CompositeDisposable _sub = new CompositeDisposable();
        /// <summary>
        /// Settings object taken from the video source; the UpdateSettings overloads write every
        /// reported entry value into it, whether the change came from the user or from a refresh.
        /// </summary>
        private readonly VideoSourceSettingsProsilicaGigE _gigeSettings;
        /// <summary>
        /// Device whose configurator is read and written; its IsOpen gates refreshes and ROI
        /// reapplication.
        /// </summary>
        private readonly IVideoDevice _videoDevice;
        /// <summary>
        /// Set in Dispose's finally block, so a second Dispose call returns at once even if the
        /// first one threw.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Backing field for ApplyROICommand; stays null until the property is first read.
        /// </summary>
        private ICommand _applyROICommand;


        /// <summary>
        /// Throws InvalidCastException if videoSource is not a VideoSourceProsilicaGigE, because of
        /// the direct cast below.
        /// </summary>
        public CameraConfigSettingsProsilicaVM(IVideoDevice videoDevice, VideoSource videoSource)
        {
            _videoDevice = videoDevice;

            var prosilicaCamera = (VideoSourceProsilicaGigE) videoSource;
            _gigeSettings = prosilicaCamera.SettingsProsilicaGigE;

            // Every entry is created before the subscription at the end, so any Update the
            // subscription triggers finds all properties set; UpdateSettingsStates dereferences
            // ExposureMode, GainMode and WhiteBalanceMode without null checks.
            FrameRate = CreateValueVM(ProsilicaFloatValueSetting.FrameRate);

            ExposureMode = CreateListVM(ProsilicaModeValueSetting.ExposureMode);
            ExposureValue = CreateValueVM(ProsilicaUIntValueSetting.ExposureValue);

            ExposureAutoAlgorithm = CreateListVM(ProsilicaModeValueSetting.ExposureAutoAlgorithmMode);
            ExposureAutoMin = CreateValueVM(ProsilicaUIntValueSetting.ExposureAutoMin);
            ExposureAutoMax = CreateValueVM(ProsilicaUIntValueSetting.ExposureAutoMax);
            ExposureAutoTolerance = CreateValueVM(ProsilicaUIntValueSetting.ExposureAutoTolerance);
            ExposureAutoOutliers = CreateValueVM(ProsilicaUIntValueSetting.ExposureAutoOutliers);
            ExposureAutoRate = CreateValueVM(ProsilicaUIntValueSetting.ExposureAutoRate);
            ExposureAutoTarget = CreateValueVM(ProsilicaUIntValueSetting.ExposureAutoTarget);

            GainMode = CreateListVM(ProsilicaModeValueSetting.GainMode);
            GainValue = CreateValueVM(ProsilicaUIntValueSetting.GainValue);
            GainAutoMin = CreateValueVM(ProsilicaUIntValueSetting.GainAutoMin);
            GainAutoMax = CreateValueVM(ProsilicaUIntValueSetting.GainAutoMax);
            GainAutoTolerance = CreateValueVM(ProsilicaUIntValueSetting.GainAutoTolerance);
            GainAutoOutliers = CreateValueVM(ProsilicaUIntValueSetting.GainAutoOutliers);
            GainAutoRate = CreateValueVM(ProsilicaUIntValueSetting.GainAutoRate);
            GainAutoTarget = CreateValueVM(ProsilicaUIntValueSetting.GainAutoTarget);

            WhiteBalanceMode = CreateListVM(ProsilicaModeValueSetting.WhiteBalanceMode);
            WhiteBalanceBlueValue = CreateValueVM(ProsilicaUIntValueSetting.WhiteBalanceBlueValue);
            WhiteBalanceRedValue = CreateValueVM(ProsilicaUIntValueSetting.WhiteBalanceRedValue);
            WhiteBalanceAutoTolerance = CreateValueVM(ProsilicaUIntValueSetting.WhiteBalanceAutoTolerance);
            WhiteBalanceAutoRate = CreateValueVM(ProsilicaUIntValueSetting.WhiteBalanceAutoRate);

            RegionXValue = CreateValueVM(ProsilicaUIntValueSetting.RegionX);
            RegionYValue = CreateValueVM(ProsilicaUIntValueSetting.RegionY);
            RegionWidthValue = CreateValueVM(ProsilicaUIntValueSetting.RegionWidth);
            RegionHeightValue = CreateValueVM(ProsilicaUIntValueSetting.RegionHeight);

            EdgeFilter = CreateListVM(ProsilicaModeValueSetting.EdgeFilter);
            Gamma = CreateValueVM(ProsilicaFloatValueSetting.Gamma);

            // Delay and interval handed to Observable.Timer inside the SwitchIf below; the timer's
            // ticks each call Update.
            var delayTime = 0.s();
            var intervalTime = 1.s();

            // Each emission calls the parameterless Update, so it refreshes only while the device
            // is open and its configurator is an IProsilicaGigEConfigurator.
            _sub.Add(videoDevice.WhenAnyValue(v => v.IsOpen)
                .SwitchIf(() => Observable.Timer(delayTime, intervalTime))
                .Subscribe(_ => Update()));
        }

        #region Interfaces

        /// <summary>
        /// Disposes only the subscription; the entries and the device are not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            try
            {
                // Ending the subscription stops the timer-driven Update calls.
                _sub.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion

        /// <summary>
        /// The command is built on first read and reused afterwards; executing it runs ApplyROI.
        /// </summary>
        public ICommand ApplyROICommand =>
            _applyROICommand ?? (_applyROICommand = new DelegateCommand(ApplyROI));


        /// <summary>
        /// Category values group the entries by heading in views that read
        /// System.ComponentModel.CategoryAttribute, such as a property grid.
        /// </summary>
        [System.ComponentModel.Category("Frame Rate")]
        public SettingsEntryMinMaxValueVM<float> FrameRate { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryListValueVM<string> ExposureMode { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<uint> ExposureValue { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<uint> ExposureAutoTarget { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<uint> ExposureAutoRate { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<uint> ExposureAutoOutliers { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<uint> ExposureAutoTolerance { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<uint> ExposureAutoMax { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryMinMaxValueVM<uint> ExposureAutoMin { get; }

        [System.ComponentModel.Category("Exposure")]
        public SettingsEntryListValueVM<string> ExposureAutoAlgorithm { get; }

        [System.ComponentModel.Category("Gamma")]
        public SettingsEntryMinMaxValueVM<float> Gamma { get; }


        [System.ComponentModel.Category("Region of Interest")]
        public SettingsEntryMinMaxValueVM<uint> RegionXValue { get; }

        [System.ComponentModel.Category("Region of Interest")]
        public SettingsEntryMinMaxValueVM<uint> RegionYValue { get; }

        [System.ComponentModel.Category("Region of Interest")]
        public SettingsEntryMinMaxValueVM<uint> RegionWidthValue { get; }

        [System.ComponentModel.Category("Region of Interest")]
        public SettingsEntryMinMaxValueVM<uint> RegionHeightValue { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryListValueVM<string> GainMode { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryMinMaxValueVM<uint> GainValue { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryMinMaxValueVM<uint> GainAutoTarget { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryMinMaxValueVM<uint> GainAutoRate { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryMinMaxValueVM<uint> GainAutoOutliers { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryMinMaxValueVM<uint> GainAutoTolerance { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryMinMaxValueVM<uint> GainAutoMax { get; }

        [System.ComponentModel.Category("Gain")]
        public SettingsEntryMinMaxValueVM<uint> GainAutoMin { get; }


        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryListValueVM<string> WhiteBalanceMode { get; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryMinMaxValueVM<uint> WhiteBalanceBlueValue { get; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryMinMaxValueVM<uint> WhiteBalanceRedValue { get; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryMinMaxValueVM<uint> WhiteBalanceAutoTolerance { get; }

        [System.ComponentModel.Category("White Balance")]
        public SettingsEntryMinMaxValueVM<uint> WhiteBalanceAutoRate { get; }


        [System.ComponentModel.Category("Filtering")]
        public SettingsEntryListValueVM<string> EdgeFilter { get; }


        #region IHandleValueChangedHandler Members

        /// <summary>
        /// Handler for float entries; the uint and mode overloads below follow the same steps with
        /// their own configurator setters.
        /// </summary>
        public void ValueChanged(
            float v,
            ProsilicaFloatValueSetting s,
            bool updating)
        {
            // The stored settings are updated even when updating is true, so the settings object
            // also follows values read back from the device.
            UpdateSettings(s, v);

            // A change flagged as updating is not written back to the device and starts no further
            // refresh; this stops read-back values from being sent to the camera again.
            if (updating) return;

            ((IProsilicaGigEConfigurator) _videoDevice.GetConfig()).SetFloatSettingValue(s, v);
            // updating is always false at this point, so this is a full refresh that reads back
            // what the device accepted, including ranges that may have moved.
            Update(updating);
        }

        public void ValueChanged(
            string v,
            ProsilicaModeValueSetting s,
            bool updating)
        {
            // The key must be one of the cases in the string UpdateSettings switch, or
            // ArgumentOutOfRangeException is thrown before the device is touched.
            UpdateSettings(s, v);

            if (updating) return;

            ((IProsilicaGigEConfigurator) _videoDevice.GetConfig()).SetModeValue(s, v);
            // Refreshes all entries and re-evaluates which manual value entries are enabled, since
            // a mode may have switched between "Manual" and another value.
            Update(updating);
        }

        public void ValueChanged(
            uint v,
            ProsilicaUIntValueSetting s,
            bool updating)
        {
            // As with the other overloads, an unlisted key throws here before SetUIntSettingValue
            // is reached.
            UpdateSettings(s, v);

            if (updating) return;

            ((IProsilicaGigEConfigurator)_videoDevice.GetConfig()).SetUIntSettingValue(s, v);
            // Reading back after the write refreshes every entry, including the region entries,
            // whose values ApplyROI depends on.
            Update(updating);
        }

        #endregion


        /// <summary>
        /// With update true only the enabled states are recomputed; otherwise each entry is also
        /// refreshed from the configurator, in the order listed below.
        /// </summary>
        private void Update(bool update=false)
        {
            try
            {
                // Runs before the early returns, so enabled states follow the mode entries even
                // while the device is closed.
                UpdateSettingsStates();

                if (update) return;
                // A closed device has no configurator values to read, so the entries keep their
                // last values.
                if (!_videoDevice.IsOpen) return;

                // If the configurator is not an IProsilicaGigEConfigurator, nothing is refreshed
                // and no exception is raised.
                if (_videoDevice.GetConfig() is IProsilicaGigEConfigurator c)
                {
                    UpdateSetting(FrameRate, c);
                    UpdateSetting(Gamma, c);

                    UpdateSetting(ExposureMode, c);
                    UpdateSetting(ExposureValue, c);
                    UpdateSetting(ExposureAutoTarget, c);
                    UpdateSetting(ExposureAutoRate, c);
                    UpdateSetting(ExposureAutoOutliers, c);
                    UpdateSetting(ExposureAutoTolerance, c);
                    UpdateSetting(ExposureAutoMax, c);
                    UpdateSetting(ExposureAutoMin, c);
                    UpdateSetting(ExposureAutoAlgorithm, c);

                    UpdateSetting(GainMode, c);
                    UpdateSetting(GainValue, c);
                    UpdateSetting(GainAutoTarget, c);
                    UpdateSetting(GainAutoRate, c);
                    UpdateSetting(GainAutoOutliers, c);
                    UpdateSetting(GainAutoTolerance, c);
                    UpdateSetting(GainAutoMax, c);
                    UpdateSetting(GainAutoMin, c);

                    UpdateSetting(WhiteBalanceMode, c);
                    UpdateSetting(WhiteBalanceBlueValue, c);
                    UpdateSetting(WhiteBalanceRedValue, c);
                    UpdateSetting(WhiteBalanceAutoTolerance, c);
                    UpdateSetting(WhiteBalanceAutoRate, c);
                    UpdateSetting(RegionXValue, c);
                    UpdateSetting(RegionYValue, c);
                    UpdateSetting(RegionWidthValue, c);
                    UpdateSetting(RegionHeightValue, c);

                    UpdateSetting(EdgeFilter, c);
                }
            }
            catch (VideoException e)
            {
                // Only VideoException is caught and logged; an exception thrown partway leaves
                // entries later in the list unrefreshed until the next call, and other exception
                // types propagate to the caller.
                Log.VM.Warn(e);
            }
        }


        /// <summary>
        /// Comparisons are exact and case-sensitive: a mode of "manual" or null disables the
        /// matching value entries. Both white balance entries follow the single WhiteBalanceMode.
        /// </summary>
        private void UpdateSettingsStates()
        {
            ExposureValue.Enabled = ExposureMode.Value == "Manual";
            GainValue.Enabled = GainMode.Value == "Manual";
            WhiteBalanceBlueValue.Enabled = WhiteBalanceMode.Value == "Manual";
            WhiteBalanceRedValue.Enabled = WhiteBalanceMode.Value == "Manual";
        }


        /// <summary>
        /// Refreshes a list entry: availability first, then the allowed values, then the current
        /// value, so the current value is set after its list of choices.
        /// </summary>
        private void UpdateSetting(
            SettingsEntryListValueVM<string> vmX,
            IProsilicaGigEConfigurator configurator)
        {
            // Entries not built as the two-type-argument form carry no setting key and are skipped
            // without change.
            if (!(vmX is SettingsEntryListValueVM<string, ProsilicaModeValueSetting> vm)) return;
            // Guards against re-entry: if this entry is already being refreshed, a nested refresh
            // returns at once.
            if (vm.Updating) return;

            // Updating stays true while values are pushed into the entry and is reset in finally
            // even if the configurator throws.
            vm.Updating = true;

            try
            {
                vm.IsAvailable = configurator.GetModeSettingExists(vm.Setting);

                // When the setting is missing, AvailableValues and Value keep whatever they held
                // before.
                if (vm.IsAvailable)
                {
                    vm.AvailableValues = configurator.GetModeValueRange(vm.Setting);
                    vm.Value = configurator.GetModeValue(vm.Setting);
                }
            }
            finally
            {
                vm.Updating = false;
            }
        }

        /// <summary>
        /// Refreshes a uint entry from the configurator's range and value; the range and value are
        /// read through the configurator's Int-named methods.
        /// </summary>
        private void UpdateSetting(
            SettingsEntryMinMaxValueVM<uint> vmX,
            IProsilicaGigEConfigurator configurator)
        {
            if (!(vmX is SettingsEntryMinMaxValueVM<uint, ProsilicaUIntValueSetting> vm)) return;
            if (vm.Updating) return;

            vm.Updating = true;

            try
            {
                // IsAvailable is set before the range check, so an entry can be available while
                // keeping its old range and value when the range below is null.
                vm.IsAvailable = configurator.GetUIntSettingExists(vm.Setting);

                if (vm.IsAvailable)
                {
                    var m = configurator.GetIntSettingRange(vm.Setting);

                    if (m != null)
                    {
                        // Increment, Min and Max are set before Value so the new value is judged
                        // against the current bounds.
                        vm.Increment = m.Inc;
                        vm.Min = m.Min;
                        vm.Max = m.Max;

                        var value = configurator.GetIntSettingValue(vm.Setting);
                        // The device value is passed through Clamp with the range bounds before it
                        // reaches the entry.
                        vm.Value = value.Clamp(m.Min, m.Max);
                    }
                }
            }
            finally
            {
                // Reset in finally so an exception from the configurator does not leave the entry
                // blocked for later refreshes.
                vm.Updating = false;
            }
        }

        /// <summary>
        /// Float counterpart of the uint refresh, used for FrameRate and Gamma.
        /// </summary>
        private void UpdateSetting(
            SettingsEntryMinMaxValueVM<float> vmX,
            IProsilicaGigEConfigurator configurator)
        {
            if (!(vmX is SettingsEntryMinMaxValueVM<float, ProsilicaFloatValueSetting> vm)) return;
            if (vm.Updating) return;

            vm.Updating = true;

            try
            {
                vm.IsAvailable = configurator.GetFloatSettingExists(vm.Setting);

                if (vm.IsAvailable)
                {
                    var m = configurator.GetFloatSettingRange(vm.Setting);

                    // A null range leaves Increment, Min, Max and Value unchanged.
                    if (m != null)
                    {
                        vm.Increment = m.Inc;
                        vm.Min = m.Min;
                        vm.Max = m.Max;

                        var value = configurator.GetFloatSettingValue(vm.Setting);
                        // As in the uint overload, the value goes through Clamp with the range
                        // bounds before being shown.
                        vm.Value = value.Clamp(m.Min, m.Max);
                    }
                }
            }
            finally
            {
                // Always cleared so later refreshes of this entry are not skipped.
                vm.Updating = false;
            }
        }


        /// <summary>
        /// Reapplies region settings by closing and reopening the device, then refreshes the
        /// entries whether or not the device was open.
        /// </summary>
        private void ApplyROI()
        {
            if (_videoDevice.IsOpen)
            {
                // Read before CloseAsync so the buffering state from before the reopen decides
                // whether RestartAsync is called.
                var isBuffering = _videoDevice.IsBuffering;
                // CloseAsync, OpenAsync and RestartAsync are started in this order, and their
                // results are not awaited here.
                _videoDevice.CloseAsync();
                _videoDevice.OpenAsync();

                if (isBuffering)
                {
                    _videoDevice.RestartAsync(750.ms());
                }
            }
            // A refresh that runs while the device is not open only recomputes enabled states,
            // because Update returns early in that case.
            Update();
        }

        /// <summary>
        /// Passing this as handler routes the entry's changes to the string ValueChanged overload,
        /// keyed by setting.
        /// </summary>
        private SettingsEntryListValueVM<string, ProsilicaModeValueSetting> CreateListVM(
            ProsilicaModeValueSetting setting)
        {
            return new SettingsEntryListValueVM<string, ProsilicaModeValueSetting>(
                this,
                setting);
        }

        /// <summary>
        /// The uint and float helpers share a name and are chosen by the setting enum type passed
        /// in.
        /// </summary>
        private SettingsEntryMinMaxValueVM<uint, ProsilicaUIntValueSetting> CreateValueVM(
            ProsilicaUIntValueSetting setting)
        {
            return new SettingsEntryMinMaxValueVM<uint, ProsilicaUIntValueSetting>(
                this,
                setting);
        }

        private SettingsEntryMinMaxValueVM<float, ProsilicaFloatValueSetting> CreateValueVM(
            ProsilicaFloatValueSetting setting)
        {
            return new SettingsEntryMinMaxValueVM<float, ProsilicaFloatValueSetting>(
                this,
                setting);
        }


        /// <summary>
        /// Maps each uint setting key to its field in the stored settings object; any key without a
        /// case throws ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateSettings(ProsilicaUIntValueSetting k, uint v)
        {
            switch (k)
            {
                case ProsilicaUIntValueSetting.ExposureValue:
                    _gigeSettings.ExposureValue = v;
                    break;

                case ProsilicaUIntValueSetting.ExposureAutoMin:
                    _gigeSettings.ExposureAutoMin = v;
                    break;
                    
                case ProsilicaUIntValueSetting.ExposureAutoMax:
                    _gigeSettings.ExposureAutoMax = v;
                    break;

                case ProsilicaUIntValueSetting.ExposureAutoTolerance:
                    _gigeSettings.ExposureAutoTolerance = v;
                    break;
                    
                case ProsilicaUIntValueSetting.ExposureAutoOutliers:
                    _gigeSettings.ExposureAutoOutliers = v;
                    break;
                    
                case ProsilicaUIntValueSetting.ExposureAutoRate:
                    _gigeSettings.ExposureAutoRate = v;
                    break;
                    
                case ProsilicaUIntValueSetting.ExposureAutoTarget:
                    _gigeSettings.ExposureAutoTarget = v;
                    break;
                    
                case ProsilicaUIntValueSetting.GainValue:
                    _gigeSettings.GainValue = v;
                    break;
                    
                case ProsilicaUIntValueSetting.GainAutoMin:
                    _gigeSettings.GainAutoMin = v;
                    break;
                    
                case ProsilicaUIntValueSetting.GainAutoMax:
                    _gigeSettings.GainAutoMax = v;
                    break;
                    
                case ProsilicaUIntValueSetting.GainAutoTolerance:
                    _gigeSettings.GainAutoTolerance = v;
                    break;
                    
                case ProsilicaUIntValueSetting.GainAutoOutliers:
                    _gigeSettings.GainAutoOutliers = v;
                    break;
                    
                case ProsilicaUIntValueSetting.GainAutoRate:
                    _gigeSettings.GainAutoRate = v;
                    break;
                    
                case ProsilicaUIntValueSetting.GainAutoTarget:
                    _gigeSettings.GainAutoTarget = v;
                    break;
                    
                case ProsilicaUIntValueSetting.WhiteBalanceRedValue:
                    _gigeSettings.WhiteBalanceRedValue = v;
                    break;
                    
                case ProsilicaUIntValueSetting.WhiteBalanceBlueValue:
                    _gigeSettings.WhiteBalanceBlueValue = v;
                    break;
                    
                case ProsilicaUIntValueSetting.WhiteBalanceAutoRate:
                    _gigeSettings.WhiteBalanceAutoRate = v;
                    break;
                    
                case ProsilicaUIntValueSetting.WhiteBalanceAutoTolerance:
                    _gigeSettings.WhiteBalanceAutoTolerance = v;
                    break;

                case ProsilicaUIntValueSetting.RegionX:
                    _gigeSettings.RegionX = v;
                    break;

                case ProsilicaUIntValueSetting.RegionY:
                    _gigeSettings.RegionY = v;
                    break;

                case ProsilicaUIntValueSetting.RegionWidth:
                    _gigeSettings.RegionWidth = v;
                    break;

                case ProsilicaUIntValueSetting.RegionHeight:
                    _gigeSettings.RegionHeight = v;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only FrameRate and Gamma are mapped; other float keys throw.
        /// </summary>
        private void UpdateSettings(ProsilicaFloatValueSetting k, float v)
        {
            switch (k)
            {
                case ProsilicaFloatValueSetting.FrameRate:
                    _gigeSettings.FrameRate = v;
                    break;

                case ProsilicaFloatValueSetting.Gamma:
                    _gigeSettings.Gamma = v;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Maps mode keys to string fields; the ImageFormatMode key is stored as PixelFormat.
        /// </summary>
        private void UpdateSettings(ProsilicaModeValueSetting k, string v)
        {
            switch (k)
            {
                case ProsilicaModeValueSetting.ExposureMode:
                    _gigeSettings.ExposureMode = v;
                    break;

                case ProsilicaModeValueSetting.ExposureAutoAlgorithmMode:
                    _gigeSettings.ExposureAutoAlgorithmMode = v;
                    break;

                case ProsilicaModeValueSetting.GainMode:
                    _gigeSettings.GainMode = v;
                    break;

                case ProsilicaModeValueSetting.WhiteBalanceMode:
                    _gigeSettings.WhiteBalanceMode = v;
                    break;

                case ProsilicaModeValueSetting.ImageFormatMode:
                    _gigeSettings.PixelFormat = v;
                    break;

                case ProsilicaModeValueSetting.EdgeFilter:
                    _gigeSettings.EdgeFilter = v;
                    break;

                // Unmapped mode keys throw, which in ValueChanged happens before any write to the
                // device.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
