/*
 * Declares a denoise settings entry view model whose constructor sets nothing, so every member
 * keeps its default.
 */
using System.Windows.Input;
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class CameraSettingsEntryDenoiseDesignVM : ICameraSettingsEntryDenoiseVM
{
   public CameraSettingsEntryDenoiseDesignVM()
   {
   }

   /// <summary>
   /// BlockRadius, the float entries, WindowRadius and ResetToDefaultsCommand stay null and Enable
   /// stays false until a caller assigns them through the public setters.
   /// </summary>
   public SettingsEntryMinMaxValueVM<int> BlockRadius { get; set; }
   public SettingsEntryFloatVM NoiseLevel { get; set; }
   public SettingsEntryFloatVM LerpCoefficient { get; set; }
   public SettingsEntryFloatVM WeightThreshold { get; set; }
   public SettingsEntryFloatVM CounterThreshold { get; set; }
   public SettingsEntryFloatVM GaussianSigma { get; set; }
   public SettingsEntryIntVM WindowRadius { get; set; }
   public bool Enable { get; set; }
   public ICommand ResetToDefaultsCommand { get; set; }
}
