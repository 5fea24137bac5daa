/*
 * Provides an empty debug-camera config view model: Dispose and Save both do nothing.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design;

public sealed class CameraConfigSettingsDebugCamDesignVM : ICameraSettingsEntryDebugCamConfigVM
{
   public void Dispose()
   {
   }

   public void Save()
   {
   }
}
