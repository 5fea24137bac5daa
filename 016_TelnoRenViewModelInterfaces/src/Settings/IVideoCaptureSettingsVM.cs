/*
 * Video capture settings: switches for DirectX rendering and encoding, retroactive color
 * correction and quick buffering, plus encoder and buffered playback sub-view-models.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface IVideoCaptureSettingsVM
{
    bool UseDxRendering { get; set; }

    bool UseDxEncoding { get; set; }

    bool UseRetroactiveCcmCorrection { get; set; }

    IVideoEncoderSettingsVM VideoEncoderSettings { get; }

    bool UseCaptureQuickBuffering { get; set; }

    IBufferedPlaybackSettingsVM BufferedPlaybackSettings { get; }
}
