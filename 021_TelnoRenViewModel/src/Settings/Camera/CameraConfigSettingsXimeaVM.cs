using MelraLin.Collect.Core.Video;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
///     XIMEA camera configuration entry for a connected <see cref="VideoSource"/>.
/// </summary>
public sealed class CameraConfigSettingsXimeaVM : ReactiveObject, ICameraSettingsEntryXimeaConfigVM
{
    private readonly IVideoDevice _videoDevice;   // captured to keep parity with siblings; not currently used
    private readonly VideoSource _videoSource;
    private bool _isDisposed;

    public CameraConfigSettingsXimeaVM(IVideoDevice videoDevice, VideoSource videoSource)
    {
        _videoDevice = videoDevice;
        _videoSource = videoSource;
    }

    public void Dispose()
    {
        // Repeat calls return early; the flag is set in finally so Dispose is idempotent.
        if (_isDisposed) return;
        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
