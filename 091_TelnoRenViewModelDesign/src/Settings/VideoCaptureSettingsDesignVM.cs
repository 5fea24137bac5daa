/*
 * Gives the video capture settings interface sample values: DirectX rendering and encoding on and
 * a sample buffered playback object. VideoEncoderSettings is left null, and the CCM correction and
 * quick-buffering flags are left false.
 */
using ReactiveUI;
using TelnoRen.Model.Settings;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

namespace TelnoRen.ViewModel.Design.Settings;

public class VideoCaptureSettingsDesignVM : ReactiveObject, IVideoCaptureSettingsVM
{
    public VideoCaptureSettingsDesignVM()
    {
        UseDxRendering = true;
        UseDxEncoding = true;
        // This is the only child object created; it can be replaced later through the setter.
        BufferedPlaybackSettings = new BufferedPlaybackSettingsDesignVM();
    }

    /// <summary>
    /// Never assigned, so it reads as null until a caller sets it.
    /// </summary>
    public IVideoEncoderSettingsVM VideoEncoderSettings { get; set; }
    public bool UseDxEncoding { get; set; }
    public bool UseDxRendering { get; set; }
    public bool UseRetroactiveCcmCorrection { get; set; }
    public bool UseCaptureQuickBuffering { get; set; }
    public IBufferedPlaybackSettingsVM BufferedPlaybackSettings { get; set; }
}
