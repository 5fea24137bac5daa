/*
 * Builds the screen-capture service factory chosen by the Lesson.ScreenCaptureUseNew setting: the
 * newer factory when it is set, otherwise the DirectShow one. The constructor only stores its
 * dependencies, and Create reads the settings each time it is called.
 */
#region

using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Installation.Info;
using MelraLin.Utils.Time;
using MelraLin.Video.Encoding;
using MelraLin.Video.ScreenCapture;
using MelraLin.Win32.CustomDispatcher;
using TelnoRen.Model.Collect.Video;

#endregion

namespace TelnoRen.Model.LessonCapture;

public sealed class ScreenCaptureServiceFactoryFactory : IScreenCaptureServiceFactoryFactory {
    private readonly IApplicationPaths _applicationPaths;
    private readonly DebugSettings _debugSettings;
    private readonly WindowMessagePumpDispatcher _messagePump;
    private readonly IPrecisionClockFactory _precisionClockFactory;
    private readonly ISettingsModel _settingsModel;
    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;

    public ScreenCaptureServiceFactoryFactory(IPrecisionClockFactory precisionClockFactory,
        ISettingsModel settingsModel, IApplicationPaths applicationPaths, DebugSettings debugSettings,
        WindowMessagePumpDispatcher messagePump, VideoFramesEncoderFactory videoFramesEncoderFactory) {
        _precisionClockFactory = precisionClockFactory;
        _settingsModel = settingsModel;
        _applicationPaths = applicationPaths;
        _debugSettings = debugSettings;
        _messagePump = messagePump;
        _videoFramesEncoderFactory = videoFramesEncoderFactory;
    }

    /// <summary>
    /// Settings are read on each call, so a changed choice applies only to later calls.
    /// LessonScreenCaptureModel calls this once, in its constructor. Both paths use the general
    /// screen-capture FPS setting.
    /// </summary>
    public IScreenCaptureServiceFactory Create() {
        if (_settingsModel.Lesson.ScreenCaptureUseNew)
            return new ScreenCapFactoryNew(_precisionClockFactory, _settingsModel.General.ScreenCaptureFPS,
                _debugSettings, _videoFramesEncoderFactory);
        // The DirectShow path gets the video settings with a graph debug folder and the window
        // message pump. The newer path gets the precision clock factory, debug settings and frame
        // encoder factory.
        return new ScreenCapFactoryDirectShow(
            new DSGraphSettings(_settingsModel.Video, _applicationPaths.DirectshowGraphDebugDir),
            _messagePump, _settingsModel.General.ScreenCaptureFPS);
    }
}
