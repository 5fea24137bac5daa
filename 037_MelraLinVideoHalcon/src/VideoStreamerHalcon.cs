/*
 * Streams images from one Halcon device as a typed streamer. The open scope opens the device
 * through its frame grabber, and the acquisition scope grabs from that open scope into a buffer
 * pool. The public constructor resolves the frame grabber and identifier parsing from the hardware
 * system's connectivity service. The internal one takes those as delegates, resolves the grabber
 * once, and wraps it in a configurator. That configurator supplies open settings and serializes
 * device settings for the life of each open scope.
 */
using System.Reactive.Disposables;
using TelnoRen.Utilities.Ref;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Extensions;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;
using System.Collections.Frozen;

namespace MelraLin.Video.Halcon;

/// <summary>
///     Streams images from the connected devices.
/// </summary>
public sealed class VideoStreamerHalcon : VideoStreamerTypedBase<VideoSourceHalcon, DependentCompositeDisposable<HOpenScopeBase>, GrabToSinkScope>
{
    private readonly HalconConfigurator _configurator;
    /// <summary>
    /// Maps a source identifier to the interface and device id the frame grabber opens. By default
    /// it uses the connectivity service's "Interface-DeviceId" split.
    /// </summary>
    private readonly Func<VideoSourceIdentifier, HalconDeviceIdentifier> _toDeviceId;
    private readonly HalconFrameGrabberBase _frameGrabber;
    /// <summary>
    /// Optional; OpenDevice falls back to HalconSettingSerializerList when this is null.
    /// </summary>
    private readonly Func<VideoSourceHalcon, IHalconSettingSerializer>? _halconSettingSerializerFunc;
    private bool _isDisposed;
    private readonly ISchedulers _schedulers;

    public VideoStreamerHalcon(
        VideoSourceIdentifier videoSourceIdentifier,
        HardwareSystemVideoHalcon hardwareSystem,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        ISchedulers schedulers,
        Func<VideoSourceHalcon, IHalconSettingSerializer>? halconSettingSerializerFunc = null)
        : this(
            videoSourceIdentifier,
            hardwareSystem.Initializer,
            id => ConnectivityOf(hardwareSystem).GetFrameGrabber(id),
            id => ConnectivityOf(hardwareSystem).ToDeviceId(id),
            clockFactory,
            timerFactory,
            schedulers,
            halconSettingSerializerFunc
            )
    {
    }

    internal VideoStreamerHalcon(
        VideoSourceIdentifier videoSourceIdentifier,
        IHardwareSystemInitializer initializer,
        Func<VideoSourceIdentifier, HalconFrameGrabberBase> getFrameGrabber,
        Func<VideoSourceIdentifier, HalconDeviceIdentifier> toDeviceId,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        ISchedulers schedulers,
        Func<VideoSourceHalcon, IHalconSettingSerializer>? halconSettingSerializerFunc)
    : base(videoSourceIdentifier, initializer, clockFactory, timerFactory, true)
    {
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _halconSettingSerializerFunc = halconSettingSerializerFunc;
        _toDeviceId = toDeviceId ?? throw new ArgumentNullException(nameof(toDeviceId));
        ArgumentNullException.ThrowIfNull(getFrameGrabber);
        // The grabber is resolved once here, so a streamer stays bound to the grabber for its
        // identifier's interface. The configurator created next is bound to that same grabber.
        _frameGrabber = getFrameGrabber(videoSourceIdentifier);
        _configurator = new HalconConfigurator(_frameGrabber);
    }



    /// <summary>
    /// The cast relies on HardwareSystemVideoHalcon exposing its Halcon connectivity service; any
    /// other service type throws InvalidCastException.
    /// </summary>
    private static HardwareSystemConnectivityServiceVideoHalcon ConnectivityOf(
        HardwareSystemVideoHalcon hardwareSystem)
    {
        return (HardwareSystemConnectivityServiceVideoHalcon)hardwareSystem.ConnectivityService;
    }

    public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan bufferDuration)
    {
        var allocator = new FFNativeImageAllocator();
        // The pool uses the same allocator for both of its allocator parameters and is named after
        // the source identifier. It is sized to hold bufferDuration of video.
        var videoBufferPool = new VideoBufferPoolCopyingDurationSize(allocator, allocator, $"{VideoSourceIdentifier}", _schedulers);
        videoBufferPool.Resize(bufferDuration);
        // Ref.Own hands ownership of the pool to the caller.
        return Ref.Own<IVideoBufferPool>(videoBufferPool);
    }

    public override void Dispose()
    {
        // Checking and setting the flag under SyncRoot lets only the first caller run the
        // disposal.
        lock (SyncRoot)
        {
            if (_isDisposed) return;
            _isDisposed = true;
        }

        try
        {
            base.Dispose();
        }
        finally
        {
            // The configurator and frame grabber are released after the base class has torn down
            // its scopes, and they are released even if base.Dispose throws.
            lock (SyncRoot)
            {
                _configurator.Dispose();
                _frameGrabber.Dispose();
            }
        }
    }

    protected override GrabToSinkScope CreateAcquisitionScope(
        DependentCompositeDisposable<HOpenScopeBase> openScope,
        TimeSpan bufferDuration,
        Ref<IVideoBufferPool> videoBufferPoolRef,
        VideoSourceHalcon videoSource)
    {
        // The acquisition scope grabs from the open device scope held inside the composite, not
        // from the composite itself.
        return new GrabToSinkScope(
            openScope.Dependent,
            ClockFactory,
            videoBufferPoolRef,
            videoSource
            );
    }
    
    protected override DependentCompositeDisposable<HOpenScopeBase> CreateOpenScope(
        VideoSourceHalcon videoSource)
    {
        return OpenDevice(videoSource);
    }
    
    public override IVideoSourceConfigurator GetConfig()
    {
        return _configurator;
    }

    public override VideoStreamerStatistics? GetStatistics()
    {
        return default;
    }

    private DependentCompositeDisposable<HOpenScopeBase> OpenDevice(VideoSource videoSource)
    {
        if (videoSource.Type != VideoSourceTypeEnum.Halcon)
        {
            throw new ArgumentException("videoSourceIdentifier is not of type Halcon", nameof(videoSource));
        }

        var supportedFormats = _frameGrabber.GetImageFormats();
        // Formats are used in the order the frame grabber reports them, and the first one is
        // opened.
        var formatToOpen = SortByDesiredFormat(supportedFormats).First();
        var deviceIdentifier = _toDeviceId((VideoSourceIdentifier)videoSource);
        // We need to create a setting serializer, as we need it later to serialize
        // the image acquisition settings we are about to load here
        var settingSerializer = _halconSettingSerializerFunc?.Invoke((VideoSourceHalcon)videoSource) ?? new HalconSettingSerializerList();
        _configurator.SettingSerializer =
            settingSerializer;
        // we use the user configurator to provide the settings to use for opening and grabbing
        var s = _configurator.OpenConfig.Value?.Freeze();
        foreach (var openSetting in s.Value.OpenSettings)
            Log.Video.Debug($"{openSetting.Def.Key} = {openSetting.Value.Value}");
        foreach (var gs in s.Value.OpenSettingsGeneric)
            Log.Video.Debug($"{gs.Def.Key} = {gs.Value.Value}");
        // Device settings saved by the serializer are applied as part of opening.
        var deviceSettings = _configurator.DeserializeDeviceSettings();
        var openScope = _frameGrabber.Open(
            deviceIdentifier,
            formatToOpen,
            s.Value.OpenSettings,
            s.Value.OpenSettingsGeneric,
            deviceSettings
            );
        // The returned scope bundles the open device with the frozen config, the configurator's
        // opened notification, and a callback that serializes device settings back. The callback
        // runs when the scope is disposed, so settings changed while open are saved on close.
        return new DependentCompositeDisposable<HOpenScopeBase>(
            openScope, DisposeOrder.AfterDependent,
            s,
            _configurator.NotifyOpened(openScope, settingSerializer),
            Disposable.Create(() => { _configurator.SerializeDeviceSettings(); })
            );
    }

    private IEnumerable<HImageFormat> SortByDesiredFormat(IEnumerable<HImageFormat> supportedFormats)
    {
        return supportedFormats;
    }
}
