/*
 * Collects one camera family's device settings as entry objects for a view to bind. Exposure, gain
 * and white balance each pair a mode enumeration with automatic-control tuning values and manual
 * values. Frame rate, gamma and an edge filter choice sit beside them. Every member here is
 * get-only, so edits go through the entry objects. Members of the inherited ICameraRoiSettingsVM
 * are included, and the entry is disposable.
 */
using System;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryProsilicaConfigVM : IDisposable, ICameraRoiSettingsVM
    {
        SettingsEntryEnumerationVM EdgeFilter { get; }

        SettingsEntryEnumerationVM ExposureAutoAlgorithm { get; }

        SettingsEntryUIntVM ExposureAutoMax { get; }

        SettingsEntryUIntVM ExposureAutoMin { get; }

        SettingsEntryUIntVM ExposureAutoOutliers { get; }

        SettingsEntryUIntVM ExposureAutoRate { get; }

        SettingsEntryUIntVM ExposureAutoTarget { get; }

        SettingsEntryUIntVM ExposureAutoTolerance { get; }

        SettingsEntryEnumerationVM ExposureMode { get; }

        SettingsEntryUIntVM ExposureValue { get; }

        SettingsEntryFloatVM FrameRate { get; }

        SettingsEntryUIntVM GainAutoMax { get; }

        SettingsEntryUIntVM GainAutoMin { get; }

        SettingsEntryUIntVM GainAutoOutliers { get; }

        SettingsEntryUIntVM GainAutoRate { get; }

        SettingsEntryUIntVM GainAutoTarget { get; }

        SettingsEntryUIntVM GainAutoTolerance { get; }

        SettingsEntryEnumerationVM GainMode { get; }

        SettingsEntryUIntVM GainValue { get; }

        SettingsEntryUIntVM WhiteBalanceAutoRate { get; }

        SettingsEntryUIntVM WhiteBalanceAutoTolerance { get; }

        SettingsEntryUIntVM WhiteBalanceBlueValue { get; }

        SettingsEntryEnumerationVM WhiteBalanceMode { get; }

        SettingsEntryUIntVM WhiteBalanceRedValue { get; }

        SettingsEntryFloatVM Gamma { get; }
    }
}
