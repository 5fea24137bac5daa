/*
 * A camera settings entry that keeps the video device and source passed to its constructor and
 * creates its own subscription group, which Dispose releases once.
 */
using MelraLin.Collect.Core.Video;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraConfigSettingsPointgreyVM : ReactiveObject, ICameraSettingsEntryPointGreyConfigVM
{
    private readonly IVideoDevice _videoDevice;
    private readonly VideoSource _videoSource;
    private bool _isDisposed;
    private readonly DisposableGroup _sub = new();

    public CameraConfigSettingsPointgreyVM(IVideoDevice videoDevice, VideoSource videoSource)
    {
        _videoDevice = videoDevice;
        _videoSource = videoSource;
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        // The finally block marks the object disposed even if releasing the group throws, so later
        // calls return early and never retry.
        try
        {
            _sub.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
