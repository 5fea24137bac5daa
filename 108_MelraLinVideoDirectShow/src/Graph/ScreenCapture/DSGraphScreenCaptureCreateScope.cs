/*
 * Creates the source filters for a screen-capture DirectShow graph. Video always comes from a
 * screen capture filter. Audio comes from the given device's DirectX capture filter, and only when
 * a device is supplied. Both COM filters are created in the constructor and read through
 * properties. A failure to create the audio filter is rethrown as a video exception with the
 * upload-failed code, and the original error is kept inside it. Dispose fully releases both COM
 * objects, then the base scope, and does nothing after the first call.
 */
using DirectShowLib;
using MelraLin.Collect.Core.Audio;
using MelraLin.Utils;
using MelraLin.Utils.Collections;
using MelraLin.Video.DirectShow.Extensions;
using MelraLin.Video.DirectShow.Filters;
using MelraLin.Video.DirectShow.Misc;
using MelraLin.Win32.CustomDispatcher;
using MelraLin.Video.MediaInfo;
using System.Threading.Tasks;

using VideoCaptureDevice = MelraLin.Collect.Core.Video.VideoCaptureDevice;
using VideoErrorEnum = MelraLin.MotionCatalyst.DomainModel.Video.VideoErrorEnum;
using VideoCompressionEnum = MelraLin.MotionCatalyst.DomainModel.Video.VideoCompressionEnum;
using VideoPixelFormatEnum = MelraLin.MotionCatalyst.DomainModel.Video.VideoPixelFormatEnum;
using VideoResolution = MelraLin.MotionCatalyst.DomainModel.Video.VideoResolution;
using VideoStreamSettings = MelraLin.MotionCatalyst.DomainModel.Video.VideoStreamSettings;
using VideoSizeParts = MelraLin.Utils.MiscUtilities.VideoSizeParts;

namespace MelraLin.Video.DirectShow.Graph.ScreenCapture;

public sealed class DSGraphScreenCaptureCreateScope : DSGraphCreateScope
{
    /// <summary>
    /// Both filter fields are passed by ref to the release helper in Dispose, so they cannot be
    /// declared readonly.
    /// </summary>
    internal IBaseFilter _cVideoSourceFilter;
    private IBaseFilter _cAudioSourceFilter;

    public DSGraphScreenCaptureCreateScope(TaskFactory                       taskFactory,
                                           ITimerService timerService,
                                           IWindowMessageHandler windowMessageHandler,
                                           IDSGraphSettings                   dsGraphSettings,
                                           IAudioDevice                      audioDevice) : base(dsGraphSettings)
    {
        AudioDevice = audioDevice;
        ArgumentNullException.ThrowIfNull(taskFactory);
        ArgumentNullException.ThrowIfNull(timerService);
        ArgumentNullException.ThrowIfNull(windowMessageHandler);
        ArgumentNullException.ThrowIfNull(dsGraphSettings);

        //// Video Source
        _cVideoSourceFilter                = InstalledFilters.CreateDirectshowFilter(ScDsFilters.SC_ScreenCapture);

        // With a null device the audio field stays null, and CAudioSourceFilter returns null.
        if(audioDevice != null)
        {
            try
            {
                _cAudioSourceFilter = audioDevice.Identifier.CreateDirectXCaptureFilter();
            }
            catch (Exception error)
            {
                // The caught exception becomes the inner exception, so the real cause of the
                // failed audio filter creation is not lost.
                throw new VideoExceptionDS(VideoErrorEnum.VE_UploadFailed, error);
            }
        }
    }

    public IAudioDevice AudioDevice { get; }
    public IBaseFilter CAudioSourceFilter
    {
        get
        {
            return _cAudioSourceFilter;
        }
    }

    internal IBaseFilter CVideoSourceFilter
    {
        get
        {
            return _cVideoSourceFilter;
        }
    }

    bool _isDisposed;
    public override void Dispose()
    {
        if(_isDisposed)
            return;

        try
        {
            ComUtils.FinalReleaseComObject(ref _cVideoSourceFilter);
            ComUtils.FinalReleaseComObject(ref _cAudioSourceFilter);
        }
        finally
        {
            // Base disposal is inside finally, so it still runs when releasing either filter
            // throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
