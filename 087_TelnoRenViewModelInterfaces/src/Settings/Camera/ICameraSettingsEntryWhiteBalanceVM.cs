/*
 * Describes the white balance panel a view binds to. It offers mode selections, Kelvin presets,
 * manual RGB gains, Kelvin and tint values, measurement-method parameters and auto sampling
 * settings. Editable state is split between entry objects and plain settable booleans for the mode
 * flags. Analyzer readings, capability flags, display strings and the Show-prefixed visibility
 * flags are get-only and computed by the implementation. The entry is disposable.
 */
using MelraLin.Video.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryWhiteBalanceVM : IDisposable
    {
        // Mode selection
        SettingsEntryEnumerationVM<WhiteBalanceMode> Mode { get; }
        /// <summary>
        /// Mode, AutoAlgorithm and ManualMode all carry the same WhiteBalanceMode type, so the
        /// interface itself does not limit any of them to auto or manual values.
        /// </summary>
        SettingsEntryEnumerationVM<WhiteBalanceMode> AutoAlgorithm { get; }
        SettingsEntryEnumerationVM<WhiteBalanceMode> ManualMode { get; }

        // Kelvin preset selection
        SettingsEntryEnumerationVM<KelvinPreset> KelvinPresetSelector { get; }
        /// <summary>
        /// Kelvin presets appear twice, as the selector entry above and as this list with a
        /// settable selection; the interface does not tie the two together.
        /// </summary>
        IReadOnlyList<KelvinPreset> KelvinPresets { get; }
        KelvinPreset SelectedKelvinPreset { get; set; }

        // Manual gain parameters (RGB mode)
        SettingsEntryFloatVM GainR { get; }
        SettingsEntryFloatVM GainG { get; }
        SettingsEntryFloatVM GainB { get; }

        // Manual parameters (Kelvin/Tint mode)
        SettingsEntryFloatVM Kelvin { get; }
        SettingsEntryFloatVM TintDuv { get; }
        SettingsEntryFloatVM Shoulder { get; }
        SettingsEntryFloatVM Strength { get; }

        // Measurement method specific parameters
        SettingsEntryIntVM MinkowskiP { get; }
        SettingsEntryDoubleVM WhitePatchPercent { get; }  // double, not int

        // Auto sampling parameters
        SettingsEntryEnumerationVM<WhiteBalanceAutoSamplingMode> AutoSamplingMode { get; }
        SettingsEntryEnumerationVM<WhiteBalanceAdaptivePreset> AdaptivePreset { get; }
        SettingsEntryIntVM AutoSamplingIntervalMs { get; }

        // Readonly display
        string CurrentGainsDisplay { get; }

        // State properties
        bool IsAvailable { get; }
        bool Enable { get; set; }
        /// <summary>
        /// IsAutoMode, IsManualGainsMode and IsManualKelvinMode are each settable on their own;
        /// nothing in the interface makes them exclusive.
        /// </summary>
        bool IsAutoMode { get; set; }
        bool IsManualGainsMode { get; set; }
        bool IsManualKelvinMode { get; set; }
        bool IsContinuousUpdate { get; set; }
        bool IsMeasuring { get; }

        // UI State properties
        string MeasureButtonText { get; }
        bool ShowAutoSection { get; }
        bool ShowManualGainsSection { get; }
        bool IsKelvinTintMode { get; }
        bool ShowMinkowskiP { get; }
        bool ShowWhitePatchPercent { get; }
        bool IsCustomKelvin { get; }
        bool ShowMeasureButton { get; }

        // Analyzer/Feedback properties
        float AnalyzerErrorMagnitude { get; }
        int AnalyzerIntervalMs { get; }
        float AnalyzerRateHz { get; }
        AdaptationSpeed AnalyzerSpeed { get; }
        string AnalyzerSpeedDisplay { get; }
        bool ShowAnalyzerState { get; }

        // Combo box options
        List<KeyValuePair<string, string>> AutoModeOptions { get; }
        List<KeyValuePair<string, string>> ManualModeOptions { get; }
        List<KeyValuePair<string, string>> AdaptivePresetOptions { get; }

        // Commands
        ICommand ResetToDefaultsCommand { get; }
        ICommand MeasureAndCorrectCommand { get; }

        // Capability properties
        bool IsRawMode { get; }
        bool UseBradford { get; }
        bool LinearizeSRgb { get; }
    }
}
