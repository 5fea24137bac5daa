/*
 * Declares only a Save method; the interface is disposable, so its owner should dispose it.
 */
using ReactiveUI;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryDebugCamConfigVM : IDisposable
{
    void Save();
}
