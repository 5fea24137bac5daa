/*
 * Declares a raw-denoise settings view model whose constructor assigns nothing: every entry, the
 * Profile enumeration and both commands are null, and Enable is false, until a caller sets them.
 * Dispose is empty.
 */
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class CameraSettingsEntryRawDenoiseDesignVM : ICameraSettingsEntryRawDenoiseVM
{
   public CameraSettingsEntryRawDenoiseDesignVM()
   {
   }

   public SettingsEntryIntVM Radius { get; set; }
   public SettingsEntryBoolVM UseSigmaMap { get; set; }
   public SettingsEntryBoolVM UseLumaGating { get; set; }
   public SettingsEntryFloatVM NoiseSigma { get; set; }
   public SettingsEntryFloatVM EpsK { get; set; }
   public SettingsEntryFloatVM EdgeThreshold { get; set; }
   public SettingsEntryFloatVM GreenWeight { get; set; }
   public SettingsEntryFloatVM GreenDenoise { get; set; }
   public SettingsEntryFloatVM StrengthRB { get; set; }
   public SettingsEntryFloatVM StrengthG { get; set; }
   public SettingsEntryFloatVM SaturationGuard { get; set; }
   /// <summary>
   /// DenoiseProfile is reached through its fully qualified name because MelraLin.Video.Core is not
   /// imported in this file.
   /// </summary>
   public SettingsEntryEnumerationVM<MelraLin.Video.Core.DenoiseProfile> Profile { get; set; }
   public bool Enable { get; set; }
   public ICommand ResetToDefaultsCommand { get; set; }
   public ICommand ApplyProfileCommand { get; set; }
   public void Dispose() { }
}
