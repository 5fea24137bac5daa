/*
 * A reactive camera settings entry whose Save and Dispose do nothing.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraConfigSettingsDebugCamVM : ReactiveObject, ICameraSettingsEntryDebugCamConfigVM
{
    public void Save()
    {
    }

    public void Dispose() { }
}
