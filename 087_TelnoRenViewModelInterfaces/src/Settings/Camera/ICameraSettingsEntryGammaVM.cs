/*
 * Exposes gamma correction: an enable flag, a preset choice, a float custom gamma entry, a
 * read-only flag for when the custom input is shown, and a reset command.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using DynamicData.Binding;
using MelraLin.Collect.Core;
using ReactiveUI;

using MelraLin.Video.Core;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryGammaVM
{
    SettingsEntryFloatVM<string> Gamma { get; }
    bool Enable { get; set; }
    GammaPreset SelectedPreset { get; set; }
    bool ShowCustomGammaInput { get; }
    ICommand ResetToDefaultsCommand { get; }
}
