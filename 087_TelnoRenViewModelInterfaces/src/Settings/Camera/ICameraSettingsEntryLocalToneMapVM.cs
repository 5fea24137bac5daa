/*
 * Defines the settings a view binds to for a local tone map filter. Three settable selections pick
 * the preset, the algorithm and the debug output. Eleven get-only float entries carry the tunable
 * parameters. A separate Enable flag and a reset command cover the filter as a whole.
 */
using DynamicData;
using MelraLin.Video.Core;
using ReactiveUI;
using System.Windows.Input;
using static MelraLin.Video.Core.VideoLocalToneMapFilter;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryLocalToneMapVM
    {
        // Control properties
        Preset Preset { get; set; }
        Mode Algorithm { get; set; }
        VideoLocalToneMapDebugModeEnum DebugMode { get; set; }

        // Parameter properties
        SettingsEntryFloatVM BaseRadiusPx { get; }
        SettingsEntryFloatVM Strength { get; }
        SettingsEntryFloatVM DetailContrast { get; }
        SettingsEntryFloatVM ShadowBoost { get; }
        SettingsEntryFloatVM HighlightCompress { get; }
        SettingsEntryFloatVM MidtonePivot { get; }
        SettingsEntryFloatVM EdgeStop { get; }
        SettingsEntryFloatVM SecondaryRadiusPx { get; }
        SettingsEntryFloatVM MultiScaleMix { get; }
        SettingsEntryFloatVM GuidedEpsilon { get; }
        SettingsEntryFloatVM LocalVsGlobalBalance { get; }

        // Overall enable
        bool Enable { get; set; }

        // Commands
        ICommand ResetToDefaultsCommand { get; }
    }
}
