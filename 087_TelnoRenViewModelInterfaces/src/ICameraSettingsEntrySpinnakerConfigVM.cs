/*
 * Contract for a camera configuration view model covering exposure, auto-exposure limits and
 * compensation, frame rate, gain, gamma, black level, white balance, region size and offset, and
 * link throughput. Numeric entries use double or long min/max entries and choices use string list
 * entries. Save is asynchronous, and the interface is disposable, so the owner must release it
 * when done.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ICameraSettingsEntrySpinnakerConfigVM : IDisposable
    {
        SettingsEntryListValueVM<string> ExposureMode { get; }
        SettingsEntryMinMaxValueVM<double> ExposureValue { get; }
        SettingsEntryMinMaxValueVM<double> ExposureAutoLowerLimitValue { get; }
        SettingsEntryMinMaxValueVM<double> ExposureAutoUpperLimitValue { get; }
        SettingsEntryListValueVM<string> ExposureAutoCompensationMode { get; }
        SettingsEntryMinMaxValueVM<double> ExposureAutoCompensationValue { get; }
        /// <summary>
        /// Switch-like settings such as this one, GammaEnabled and BlackLevelEnabled are bool
        /// entries rather than plain bools, so they carry the same entry metadata as the other
        /// settings.
        /// </summary>
        SettingsEntryBoolValueVM FrameRateMode { get; }
        SettingsEntryMinMaxValueVM<double> FrameRateValue { get; }
        SettingsEntryListValueVM<string> FrameRateAutoMode { get; }
        SettingsEntryListValueVM<string> GainMode { get; }
        SettingsEntryMinMaxValueVM<double> GainValue { get; }
        SettingsEntryMinMaxValueVM<double> GainAutoLowerLimit { get; }
        SettingsEntryMinMaxValueVM<double> GainAutoUpperLimit { get; }
        SettingsEntryMinMaxValueVM<double> Gamma { get; }
        SettingsEntryBoolValueVM GammaEnabled { get; }
        SettingsEntryMinMaxValueVM<double> BlackLevel { get; }
        SettingsEntryBoolValueVM BlackLevelEnabled { get; }
        SettingsEntryListValueVM<string> WhiteBalanceMode { get; }
        SettingsEntryMinMaxValueVM<double> WhiteBalanceRatio { get; }
        SettingsEntryListValueVM<string> WhiteBalanceAutoProfile { get; }
        SettingsEntryMinMaxValueVM<double> WhiteBalanceAutoDamping { get; }
        SettingsEntryMinMaxValueVM<double> WhiteBalanceAutoLowerLimit { get; }
        SettingsEntryMinMaxValueVM<double> WhiteBalanceAutoUpperLimit { get; }
        /// <summary>
        /// Height, OffsetX, OffsetY and Width use long entries, which gives the region its own
        /// bounds for each axis.
        /// </summary>
        SettingsEntryMinMaxValueVM<long> Height { get; }
        SettingsEntryMinMaxValueVM<long> OffsetX { get; }
        SettingsEntryMinMaxValueVM<long> OffsetY { get; }
        SettingsEntryMinMaxValueVM<long> Width { get; }
        SettingsEntryMinMaxValueVM<long> DeviceLinkThroughputLimit { get; }
        SettingsEntryMinMaxValueVM<long> GevPacketSize { get; }
        /// <summary>
        /// Unlike the other settings views, the reset here is exposed as ResetSettings rather than
        /// a ResetToDefaultsCommand.
        /// </summary>
        ICommand ResetSettings { get; }
        SettingsEntryListValueVM<string> ExposureTargetGreyValueAutoMode { get; }
        SettingsEntryMinMaxValueVM<double> ExposureTargetGreyValue { get; }
        SettingsEntryMinMaxValueVM<double> ExposureTargetGrayValueLowerLimit { get; }
        SettingsEntryMinMaxValueVM<double> ExposureTargetGrayValueUpperLimit { get; }

        /// <summary>
        /// Returns a Task, so callers should await it before relying on the settings being
        /// persisted or before disposing the view model.
        /// </summary>
        Task Save();
    }
}
