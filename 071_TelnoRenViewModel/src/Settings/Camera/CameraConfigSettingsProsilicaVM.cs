#define USE_MODE_VALUES

using System;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.PvApi;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;
using SettingsEntryFloatVM = TelnoRen.ViewModel.Interfaces.Settings.Camera.SettingsEntryFloatVM;
#if USE_MODE_VALUES
using SettingsEntryEnumerationVM = TelnoRen.ViewModel.Interfaces.Settings.Camera.SettingsEntryEnumerationVM;
using SettingsEntryUIntVM = TelnoRen.ViewModel.Interfaces.Settings.Camera.SettingsEntryUIntVM;
#endif

namespace TelnoRen.ViewModel.Settings.Camera
{
    /// <summary>
    /// View model for the <see cref="ICameraSettingsEntryProsilicaConfigVM"/> interface.
    /// </summary>
    public sealed class CameraConfigSettingsProsilicaVM : ReactiveObject, ICameraSettingsEntryProsilicaConfigVM, IDisposable, ICameraRoiSettingsVM,
        IHandleValueChangedHandler<string, ProsilicaModeValueSetting>,
        IHandleValueChangedHandler<uint, ProsilicaUIntValueSetting>,
        IHandleValueChangedHandler<float, ProsilicaFloatValueSetting>
    {
        #region ICameraSettingsEntryProsilicaConfigVM Members

        [Category("Frame Rate")]
        public SettingsEntryFloatVM FrameRate { get; }

        [Category("Exposure")]
        public SettingsEntryEnumerationVM ExposureMode { get; }

        [Category("Exposure")]
        public SettingsEntryUIntVM ExposureValue { get; }

        [Category("Exposure")]
        public SettingsEntryUIntVM ExposureAutoTarget { get; }

        [Category("Exposure")]
        public SettingsEntryUIntVM ExposureAutoRate { get; }

        [Category("Exposure")]
        public SettingsEntryUIntVM ExposureAutoOutliers { get; }

        [Category("Exposure")]
        public SettingsEntryUIntVM ExposureAutoTolerance { get; }

        [Category("Exposure")]
        public SettingsEntryUIntVM ExposureAutoMax { get; }

        [Category("Exposure")]
        public SettingsEntryUIntVM ExposureAutoMin { get; }

        [Category("Exposure")]
        public SettingsEntryEnumerationVM ExposureAutoAlgorithm { get; }

        [Category("Gamma")]
        public SettingsEntryFloatVM Gamma { get; }

        [Category("Region of Interest")]
        public SettingsEntryUIntVM RegionXValue { get; }

        [Category("Region of Interest")]
        public SettingsEntryUIntVM RegionYValue { get; }

        [Category("Region of Interest")]
        public SettingsEntryUIntVM RegionWidthValue { get; }

        [Category("Region of Interest")]
        public SettingsEntryUIntVM RegionHeightValue { get; }

        [Category("Gain")]
        public SettingsEntryEnumerationVM GainMode { get; }

        [Category("Gain")]
        public SettingsEntryUIntVM GainValue { get; }

        [Category("Gain")]
        public SettingsEntryUIntVM GainAutoTarget { get; }

        [Category("Gain")]
        public SettingsEntryUIntVM GainAutoRate { get; }

        [Category("Gain")]
        public SettingsEntryUIntVM GainAutoOutliers { get; }

        [Category("Gain")]
        public SettingsEntryUIntVM GainAutoTolerance { get; }

        [Category("Gain")]
        public SettingsEntryUIntVM GainAutoMax { get; }

        [Category("Gain")]
        public SettingsEntryUIntVM GainAutoMin { get; }

        [Category("White Balance")]
        public SettingsEntryEnumerationVM WhiteBalanceMode { get; }

        [Category("White Balance")]
        public SettingsEntryUIntVM WhiteBalanceBlueValue { get; }

        [Category("White Balance")]
        public SettingsEntryUIntVM WhiteBalanceRedValue { get; }

        [Category("White Balance")]
        public SettingsEntryUIntVM WhiteBalanceAutoTolerance { get; }

        [Category("White Balance")]
        public SettingsEntryUIntVM WhiteBalanceAutoRate { get; }

        [Category("Filtering")]
        public SettingsEntryEnumerationVM EdgeFilter { get; }

        #endregion

        #region IDispose interface

        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _sub.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion

        public ICommand ApplyROICommand
            => _applyROICommand ??= ReactiveCommand.Create(ApplyROI);

        private ICommand _applyROICommand;

        private readonly VideoSourceSettingsProsilicaGigE _gigeSettings;

        public CameraConfigSettingsProsilicaVM(MelraLin.Collect.Core.Video.IVideoDevice videoDevice, MelraLin.Collect.Core.Video.VideoSource videoSource)
        {
            _videoDevice = videoDevice;
            var source = (VideoSourceProsilicaGigE)videoSource;
            _gigeSettings = source.SettingsProsilicaGigE;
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

            WhiteBalanceMode = CreateListVM(ProsilicaModeValueSetting.WhiteBalance);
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

            var delayTime = 0.s();
            var intervalTime = 1.s();
            _sub. Add(
                    videoDevice
                    .WhenAnyValue(v => v.IsOpen)
                    .SwitchIf(
                        () => Observable.Timer(delayTime, intervalTime)
                    )
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    . Subscribe(_ =>
                        {
                            Update();
                        })
                );
        }

        #region IHandleValueChangedHandler<float, ProsilicaFloatValueSetting> Members

        public void ValueChanged(float v, ProsilicaFloatValueSetting s, bool updating)
        {
            UpdateSettings(s, v);

            if (updating)
                return;

            var c = (IProsilicaGigEConfigurator) _videoDevice.GetConfig ();
            c.SetFloatSettingValue(s, v);
            Update(updating);
        }
        #endregion
#region IHandleValueChangedHandler<string, ProsilicaModeValueSetting> Members

        public void ValueChanged(String v, ProsilicaModeValueSetting s, Boolean updating)
        {
            UpdateSettings(s, v);

            if (updating)
                return;

            var c = (IProsilicaGigEConfigurator) _videoDevice.GetConfig ();
            c.SetModeValue(s, v);
            Update(updating);
        }
        #endregion
#region IHandleValueChangedHandler<uint, ProsilicaUIntValueSetting> Members

        public void ValueChanged(UInt32 v, ProsilicaUIntValueSetting s, Boolean updating)
        {
            UpdateSettings(s, v);

            if (updating)
                return;

            var c = (IProsilicaGigEConfigurator) _videoDevice.GetConfig ();
            c.SetUIntSettingValue(s, v);
            Update(updating);
        }
        #endregion
        #region Private Members

        private void Update(bool update = false)
        {
            try
            {
                UpdateSettingsStates();

                if (update)
                    return;

                if (!_videoDevice.IsOpen)
                    return;

                var configurator = _videoDevice.GetConfig() as IProsilicaGigEConfigurator;
                if (configurator is not null)
                {
                    UpdateSetting (FrameRate,                  configurator);
                    UpdateSetting (Gamma,                      configurator);

                    UpdateSetting (ExposureMode,               configurator);
                    UpdateSetting (ExposureValue,              configurator);
                    UpdateSetting (ExposureAutoTarget,         configurator);
                    UpdateSetting (ExposureAutoRate,           configurator);
                    UpdateSetting (ExposureAutoOutliers,       configurator);
                    UpdateSetting (ExposureAutoTolerance,      configurator);
                    UpdateSetting (ExposureAutoMax,            configurator);
                    UpdateSetting (ExposureAutoMin,            configurator);
                    UpdateSetting (ExposureAutoAlgorithm,      configurator);

                    UpdateSetting (GainMode,                   configurator);
                    UpdateSetting (GainValue,                  configurator);
                    UpdateSetting (GainAutoTarget,             configurator);
                    UpdateSetting (GainAutoRate,               configurator);
                    UpdateSetting (GainAutoOutliers,           configurator);
                    UpdateSetting (GainAutoTolerance,          configurator);
                    UpdateSetting (GainAutoMax,                configurator);
                    UpdateSetting (GainAutoMin,                configurator);

                    UpdateSetting (WhiteBalanceMode,           configurator);
                    UpdateSetting (WhiteBalanceBlueValue,      configurator);
                    UpdateSetting (WhiteBalanceRedValue,       configurator);
                    UpdateSetting (WhiteBalanceAutoTolerance,  configurator);
                    UpdateSetting (WhiteBalanceAutoRate,       configurator);

                    UpdateSetting (RegionXValue,               configurator);
                    UpdateSetting(RegionYValue,                configurator);
                    UpdateSetting(RegionWidthValue,            configurator);
                    UpdateSetting(RegionHeightValue,           configurator);

                    UpdateSetting (EdgeFilter,                 configurator);
                }
            }
            catch (VideoException e)
            {
                Log.VM.Warn(e);
            }
        }

        private void UpdateSettingsStates()
        {
            ExposureValue.Enabled = ExposureMode.Value == "Manual";
            GainValue.Enabled = GainMode.Value == "Manual";
            WhiteBalanceBlueValue.Enabled = WhiteBalanceMode.Value == "Manual";
            WhiteBalanceRedValue.Enabled = WhiteBalanceMode.Value == "Manual";
        }

        private void UpdateSetting(SettingsEntryEnumerationVM vmX, IProsilicaGigEConfigurator configurator)
        {
            if (vmX is not SettingsEntryEnumerationVM<ProsilicaModeValueSetting> vm)
                return;

            if (vm.Updating)
                return;

            vm.Updating = true;
            try
            {
                vm.IsImplemented = configurator.GetModeSettingExists(vm.Setting);
                if (vm.IsImplemented)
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

        private void UpdateSetting(SettingsEntryUIntVM vmX, IProsilicaGigEConfigurator configurator)
        {
            if (vmX is not SettingsEntryUIntVM<ProsilicaUIntValueSetting> vm)
                return;

            if (vm.Updating)
                return;

            vm.Updating = true;
            try
            {
                vm.IsImplemented = configurator.GetUIntSettingExists(vm.Setting);
                if (vm.IsImplemented)
                {
                    var range = configurator.GetIntSettingRange(vm.Setting);
                    if (range is not null)
                    {
                        vm.Increment = range.Inc;
                        vm.Min = range.Min;
                        vm.Max = range.Max;
                        var value = configurator.GetIntSettingValue(vm.Setting);
                        vm.Value = value.Clamp(range.Min, range.Max);
                    }
                }
            }
            finally
            {
                vm.Updating = false;
            }
        }

        private void UpdateSetting(SettingsEntryFloatVM vmX, IProsilicaGigEConfigurator configurator)
        {
            if (vmX is not SettingsEntryFloatVM<ProsilicaFloatValueSetting> vm)
                return;

            if (vm.Updating)
                return;

            vm.Updating = true;
            try
            {
                vm.IsImplemented = configurator.GetFloatSettingExists(vm.Setting);
                if (vm.IsImplemented)
                {
                    var range = configurator.GetFloatSettingRange(vm.Setting);
                    if (range is not null)
                    {
                        vm.Increment = range.Inc;
                        vm.Min = range.Min;
                        vm.Max = range.Max;
                        var value = configurator.GetFloatSettingValue(vm.Setting);
                        vm.Value = value.Clamp(range.Min, range.Max);
                    }
                }
            }
            finally
            {
                vm.Updating = false;
            }
        }

        private async void ApplyROI()
        {
            try
            {
                if (_videoDevice.IsOpen)
                {
                    var started = _videoDevice.IsBuffering;
                    await _videoDevice.CloseAsync();
                    await _videoDevice.OpenAsync();
                    if (started)
                        await _videoDevice.RestartAsync(750.ms());
                }
                Update();
            }
            catch
                (Exception e)
            {
                Log.VM.Warn(e, "Failed to set restart device to apply ROI");
            }
        }


        private SettingsEntryEnumerationVM<ProsilicaModeValueSetting> CreateListVM(ProsilicaModeValueSetting setting)
        {
            return new SettingsEntryEnumerationVM<ProsilicaModeValueSetting>(this, setting);
        }

        private SettingsEntryUIntVM<ProsilicaUIntValueSetting> CreateValueVM(ProsilicaUIntValueSetting setting)
        {
            return new SettingsEntryUIntVM<ProsilicaUIntValueSetting>(this, setting);
        }

        private SettingsEntryFloatVM<ProsilicaFloatValueSetting> CreateValueVM(ProsilicaFloatValueSetting setting)
        {
            return new SettingsEntryFloatVM<ProsilicaFloatValueSetting>(this, setting);
        }

        private void UpdateSettings(ProsilicaUIntValueSetting k, UInt32 v)
        {
            switch (k)
            {
                case ProsilicaUIntValueSetting.ExposureValue:
                    _gigeSettings.ExposureValue = v;
                    return;

                case ProsilicaUIntValueSetting.ExposureAutoMin:
                    _gigeSettings.ExposureAutoMin = v;
                    return;

                case ProsilicaUIntValueSetting.ExposureAutoMax:
                    _gigeSettings.ExposureAutoMax = v;
                    return;

                case ProsilicaUIntValueSetting.ExposureAutoTolerance:
                    _gigeSettings.ExposureAutoTolerance = v;
                    return;

                case ProsilicaUIntValueSetting.ExposureAutoOutliers:
                    _gigeSettings.ExposureAutoOutliers = v;
                    return;

                case ProsilicaUIntValueSetting.ExposureAutoRate:
                    _gigeSettings.ExposureAutoRate = v;
                    return;

                case ProsilicaUIntValueSetting.ExposureAutoTarget:
                    _gigeSettings.ExposureAutoTarget = v;
                    return;

                case ProsilicaUIntValueSetting.GainValue:
                    _gigeSettings.GainValue = v;
                    return;

                case ProsilicaUIntValueSetting.GainAutoMin:
                    _gigeSettings.GainAutoMin = v;
                    return;

                case ProsilicaUIntValueSetting.GainAutoMax:
                    _gigeSettings.GainAutoMax = v;
                    return;

                case ProsilicaUIntValueSetting.GainAutoTolerance:
                    _gigeSettings.GainAutoTolerance = v;
                    return;

                case ProsilicaUIntValueSetting.GainAutoOutliers:
                    _gigeSettings.GainAutoOutliers = v;
                    return;

                case ProsilicaUIntValueSetting.GainAutoRate:
                    _gigeSettings.GainAutoRate = v;
                    return;

                case ProsilicaUIntValueSetting.GainAutoTarget:
                    _gigeSettings.GainAutoTarget = v;
                    return;

                case ProsilicaUIntValueSetting.WhiteBalanceRedValue:
                    _gigeSettings.WhiteBalanceRedValue = v;
                    return;

                case ProsilicaUIntValueSetting.WhiteBalanceBlueValue:
                    _gigeSettings.WhiteBalanceBlueValue = v;
                    return;

                case ProsilicaUIntValueSetting.WhiteBalanceAutoRate:
                    _gigeSettings.WhiteBalanceAutoRate = v;
                    return;

                case ProsilicaUIntValueSetting.WhiteBalanceAutoTolerance:
                    _gigeSettings.WhiteBalanceAutoTolerance = v;
                    return;

                case ProsilicaUIntValueSetting.RegionX:
                    _gigeSettings.RegionX = v;
                    return;

                case ProsilicaUIntValueSetting.RegionY:
                    _gigeSettings.RegionY = v;
                    return;

                case ProsilicaUIntValueSetting.RegionWidth:
                    _gigeSettings.RegionWidth = v;
                    return;

                case ProsilicaUIntValueSetting.RegionHeight:
                    _gigeSettings.RegionHeight = v;
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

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

        private void UpdateSettings(ProsilicaModeValueSetting k, string v)
        {
            switch (k)
            {
                case ProsilicaModeValueSetting.ExposureMode:
                    _gigeSettings.ExposureMode = v;
                    return;

                case ProsilicaModeValueSetting.ExposureAutoAlgorithmMode:
                    _gigeSettings.ExposureAutoAlgorithmMode = v;
                    return;

                case ProsilicaModeValueSetting.GainMode:
                    _gigeSettings.GainMode = v;
                    return;

                case ProsilicaModeValueSetting.WhiteBalance:
                    _gigeSettings.WhiteBalanceMode = v;
                    return;

                case ProsilicaModeValueSetting.PixelFormat:
                    _gigeSettings.PixelFormat = v;
                    return;

                case ProsilicaModeValueSetting.EdgeFilter:
                    _gigeSettings.EdgeFilter = v;
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private readonly MelraLin.Collect.Core.Video.IVideoDevice _videoDevice;
        private readonly DisposableGroup _sub = new();
        private bool _isDisposed;

#endregion Private Members
    }
}
