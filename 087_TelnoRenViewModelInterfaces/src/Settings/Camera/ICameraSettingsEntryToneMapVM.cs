/*
 * Exposes a global tone map through settable mode and preset values and seven float entries.
 * Unlike the plain float entries of the sibling filters, these are typed with a string parameter.
 * An enable flag and a reset command complete it.
 */
using System.Windows.Input;
using static MelraLin.Video.Core.VideoToneMapFilter;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryToneMapVM
    {
        ToneMapMode Mode { get; set; }

        ToneMapPreset Preset { get; set; }

        // Global operator parameters
        SettingsEntryFloatVM<string> Exposure { get; }

        SettingsEntryFloatVM<string> WhitePoint { get; }

        SettingsEntryFloatVM<string> HighlightDesatStrength { get; }

        SettingsEntryFloatVM<string> HighlightCompress { get; }

        SettingsEntryFloatVM<string> ShadowBoost { get; }

        SettingsEntryFloatVM<string> GlobalContrast { get; }

        SettingsEntryFloatVM<string> GlobalPivot { get; }

        // Overall enable
        bool Enable { get; set; }

        ICommand ResetToDefaultsCommand { get; }
    }
}
