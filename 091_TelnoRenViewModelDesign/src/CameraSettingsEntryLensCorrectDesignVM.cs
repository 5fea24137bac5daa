/*
 * Declares a lens-correction view model whose members are set by nothing, so they keep their
 * defaults.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class CameraSettingsEntryLensCorrectDesignVM : ICameraSettingsEntryLensCorrectVM
{
   public CameraSettingsEntryLensCorrectDesignVM()
   {
   }

   /// <summary>
   /// The private setters are never called, so K1, K2, K3 and ResetToDefaultsCommand are always
   /// null.
   /// </summary>
   public SettingsEntryMinMaxValueVM<float> K1 { get; private set; }
   public SettingsEntryMinMaxValueVM<float> K2 { get; private set; }
   public SettingsEntryMinMaxValueVM<float> K3 { get; private set; }
   public bool ShowGrid { get; set; }
   public bool Enable { get; set; }
   public ICommand ResetToDefaultsCommand { get; private set; }
}
