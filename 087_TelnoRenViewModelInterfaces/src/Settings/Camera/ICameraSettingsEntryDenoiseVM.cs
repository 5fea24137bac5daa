/*
 * Exposes the denoise filter's parameters: five float entries (noise level, lerp coefficient,
 * weight and counter thresholds, Gaussian sigma), an int window radius, an enable flag and a reset
 * command.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using DynamicData.Binding;
using MelraLin.Collect.Core;
using ReactiveUI;
using MelraLin.Video.Core;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryDenoiseVM
{
    SettingsEntryFloatVM NoiseLevel { get; }
    SettingsEntryFloatVM LerpCoefficient { get; }
    SettingsEntryFloatVM WeightThreshold { get; }
    SettingsEntryFloatVM CounterThreshold { get; }
    SettingsEntryFloatVM GaussianSigma { get; }
    bool Enable { get; set; }
    ICommand ResetToDefaultsCommand { get; }
    SettingsEntryIntVM WindowRadius { get; }
}
