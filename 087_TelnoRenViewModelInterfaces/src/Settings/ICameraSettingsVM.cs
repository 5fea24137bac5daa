/*
 * Declares the camera settings page view model. It has a read-only observable collection of video
 * device view models, licensed and enabled camera counts, error and warning text with matching
 * flags, and an asynchronous call that closes all cameras.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface ICameraSettingsVM: IReactiveObject, IDisposable
{
    ReadOnlyObservableCollection<IVideoDeviceVM> VideoSources { get; }

    int LicensedCameras { get; }
    int EnabledCameras { get; }
    string Errors { get; }
    string Warnings { get; }
    bool HasErrors { get; }
    bool HasWarnings { get; }
    Task CloseAllCamerasAsync();
}
