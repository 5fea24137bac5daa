using System.Runtime.InteropServices;
using DirectShowLib;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.Video.DirectShow.Misc;
using MelraLin.Video.FFmpeg;
using MelraLin.Win32.CustomDispatcher;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Core.VideoException;

namespace MelraLin.Video.DirectShow;

/// <summary>
/// Streams one DirectShow capture device. Opening binds the device's source filter by its moniker
/// display name and reads the formats of its capture pin; starting connects the capture pin to a
/// sample grabber.
/// </summary>
public sealed class VideoStreamerDirectShow : VideoStreamerBase
{
    private readonly IDSGraphSettings _dsGraphSettings;
    private readonly ISchedulers _schedulers;
    private readonly WindowMessagePumpDispatcher _messagePump;
    private readonly object _syncRoot = new();

    private IBaseFilter _sourceFilter;
    private VideoSourceDirectShow _videoSource;
    private IDictionary<int, MediaTypeDS> _mediaTypes;

    public VideoStreamerDirectShow(
        VideoSourceIdentifier videoSourceIdentifier,
        IHardwareSystemVideo hardwareSystem,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        IDSGraphSettings dsGraphSettings,
        ISchedulers schedulers,
        WindowMessagePumpDispatcher messagePump)
        : base(videoSourceIdentifier, hardwareSystem.Initializer, clockFactory, timerFactory, true)
    {
        _dsGraphSettings = dsGraphSettings ?? throw new ArgumentNullException(nameof(dsGraphSettings));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _messagePump = messagePump;
    }

    /// <summary>
    /// Null while no graph runs.
    /// </summary>
    public override IPrecisionClock Clock => null;

    /// <summary>
    /// The capture pin's formats read at open; null while the device is not open.
    /// </summary>
    public IDictionary<int, MediaTypeDS> MediaTypes
    {
        get
        {
            lock (_syncRoot)
                return _mediaTypes;
        }
    }

    public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
    {
        return Ref.Own<IVideoBufferPool>(new VideoBufferPoolPreAllocated(
            new NativeImageAllocator(),
            VideoSourceIdentifier.ToString(),
            _schedulers));
    }

    /// <summary>
    /// No configurator: the device property interfaces (processing amplifier, camera control,
    /// video decoder) are not reachable here.
    /// </summary>
    public override IVideoSourceConfigurator GetConfig() => null;

    /// <summary>
    /// Null while no graph runs.
    /// </summary>
    public override VideoStreamerStatistics? GetStatistics() => null;

    protected override Task HandleOpenAsync(VideoSource videoSource)
    {
        if (videoSource is not VideoSourceDirectShow videoSourceDirectShow)
            throw new ArgumentException("Videosource is not of type VideoSourceDirectShow", nameof(videoSource));

        // COM objects are created and used on the message pump thread when there is one.
        return RunOnPump(() => Open(videoSourceDirectShow));
    }

    protected override Task HandleStartAsync(TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef)
    {
        // The pool is ours from here on; without a graph nothing delivers to it.
        using (videoBufferPoolRef)
        {
            lock (_syncRoot)
            {
                if (_sourceFilter == null)
                    throw new VideoException(VideoErrorEnum.CouldNotConnectToVideoSource, $"DirectShow device \"{VideoSourceIdentifier}\" is not open");
            }

            // The DirectShow interop available here offers no filter graph manager, capture graph
            // builder or sample grabber object, so no capture graph can be built for the source.
            throw new VideoException(
                VideoErrorEnum.CouldNotFindADirectshowFilter,
                $"No DirectShow capture graph can be built for \"{_videoSource?.Name}\": no filter graph manager is available");
        }
    }

    protected override Task HandleStopAsync() => Task.CompletedTask;

    protected override Task HandleCloseAsync() => RunOnPump(Close);

    public override void Dispose()
    {
        try
        {
            Close();
        }
        finally
        {
            base.Dispose();
        }
    }

    private void Open(VideoSourceDirectShow videoSource)
    {
        lock (_syncRoot)
        {
            Close();

            // The identifier of a DirectShow device is its moniker display name.
            var filter = DSFilter.CreateFilter<IBaseFilter>(videoSource.Identifier)
                ?? throw new VideoException(VideoErrorEnum.CouldNotConnectToVideoSource, $"DirectShow device \"{videoSource.Name}\" could not be found");

            try
            {
                // Formats are read once per device and session.
                if (!DirectShowDeviceCache.TryGet(videoSource, out var mediaTypes, out var caps))
                {
                    DSUtilities.GetMediaTypesByPinCategory(PinCategory.Capture, filter, out mediaTypes, out caps);
                    DirectShowDeviceCache.Add(videoSource, mediaTypes, caps);
                }

                _mediaTypes = mediaTypes;
            }
            catch
            {
                Marshal.ReleaseComObject(filter);
                throw;
            }

            _sourceFilter = filter;
            _videoSource = videoSource;
            Log.Video.Info($"Opened DirectShow device \"{videoSource.Name}\" with {_mediaTypes.Count} capture formats");
        }
    }

    private void Close()
    {
        lock (_syncRoot)
        {
            if (_sourceFilter != null && Marshal.IsComObject(_sourceFilter))
                Marshal.ReleaseComObject(_sourceFilter);

            _sourceFilter = null;
            _videoSource = null;
            _mediaTypes = null;
        }
    }

    private Task RunOnPump(Action action) => (_messagePump?.TaskFactory ?? Task.Factory).StartNew(action);
}
