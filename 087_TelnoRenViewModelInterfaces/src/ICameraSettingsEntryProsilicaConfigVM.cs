/*
 * Contract for a camera configuration view model that groups exposure, gain, white balance, frame
 * rate, gamma and edge-filter settings as separate entry objects. Each property is get-only, so a
 * view binds to the entry and changes its value rather than replacing it. Choice settings use
 * string list entries, and numeric settings use min/max entries that carry their own bounds.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Implementers must also satisfy ICameraRoiSettingsVM, and they must be disposable, so the
    /// owner has to dispose them when the settings view is closed.
    /// </summary>
    public interface ICameraSettingsEntryProsilicaConfigVM : IDisposable, ICameraRoiSettingsVM
    {
        /// <summary>
        /// List entries such as this one and the four Mode properties hold one string taken from a
        /// set of available values.
        /// </summary>
        SettingsEntryListValueVM<string> EdgeFilter { get; }
        SettingsEntryListValueVM<string> ExposureAutoAlgorithm { get; }
        SettingsEntryMinMaxValueVM<uint> ExposureAutoMax { get; }
        SettingsEntryMinMaxValueVM<uint> ExposureAutoMin { get; }
        SettingsEntryMinMaxValueVM<uint> ExposureAutoOutliers { get; }
        SettingsEntryMinMaxValueVM<uint> ExposureAutoRate { get; }
        SettingsEntryMinMaxValueVM<uint> ExposureAutoTarget { get; }
        SettingsEntryMinMaxValueVM<uint> ExposureAutoTolerance { get; }
        SettingsEntryListValueVM<string> ExposureMode { get; }
        SettingsEntryMinMaxValueVM<uint> ExposureValue { get; }
        /// <summary>
        /// FrameRate and Gamma are the only float entries; every other numeric entry uses uint, so
        /// none of those can hold a negative value.
        /// </summary>
        SettingsEntryMinMaxValueVM<float> FrameRate { get; }
        SettingsEntryMinMaxValueVM<uint> GainAutoMax { get; }
        SettingsEntryMinMaxValueVM<uint> GainAutoMin { get; }
        SettingsEntryMinMaxValueVM<uint> GainAutoOutliers { get; }
        SettingsEntryMinMaxValueVM<uint> GainAutoRate { get; }
        SettingsEntryMinMaxValueVM<uint> GainAutoTarget { get; }
        SettingsEntryMinMaxValueVM<uint> GainAutoTolerance { get; }
        SettingsEntryListValueVM<string> GainMode { get; }
        SettingsEntryMinMaxValueVM<uint> GainValue { get; }
        SettingsEntryMinMaxValueVM<uint> WhiteBalanceAutoRate { get; }
        SettingsEntryMinMaxValueVM<uint> WhiteBalanceAutoTolerance { get; }
        SettingsEntryMinMaxValueVM<uint> WhiteBalanceBlueValue { get; }
        SettingsEntryListValueVM<string> WhiteBalanceMode { get; }
        SettingsEntryMinMaxValueVM<uint> WhiteBalanceRedValue { get; }
        SettingsEntryMinMaxValueVM<float> Gamma { get; }
    }
}
