/*
 * Exposes the chroma-guided denoise parameters: an int radius, five float entries (spatial and
 * range sigma, luma and chroma alpha, edge stop), a profile enumeration, flags for enabling,
 * preserving luma detail and expanding the panel, and a reset command.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using DynamicData.Binding;
using MelraLin.Collect.Core;
using ReactiveUI;
using MelraLin.Video.Core;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryDenoiseChromaGuidedVM
{
    SettingsEntryIntVM Radius { get; }
    SettingsEntryFloatVM SigmaSpatial { get; }
    SettingsEntryFloatVM SigmaRange { get; }
    SettingsEntryFloatVM LumaAlpha { get; }
    SettingsEntryFloatVM ChromaAlpha { get; }
    SettingsEntryFloatVM EdgeStop { get; }
    SettingsEntryEnumerationVM<ChromaDenoiseProfileEnum> Profile { get; }
    bool Enable { get; set; }
    bool PreserveLumaDetail { get; set; }
    bool IsExpanded { get; set; }
    ICommand ResetToDefaultsCommand { get; }
}
