using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.Video.DirectShow.Misc;
using MelraLin.Win32.CustomDispatcher;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

namespace MelraLin.Video.DirectShow;

/// <summary>
/// Lists the DirectShow filters of one category (the video input devices) as video sources. Each
/// device is identified by its moniker display name, which is also what the streamer binds to.
/// </summary>
public sealed class HardwareSystemConnectivityServiceVideoDirectShow : IHardwareSystemConnectivityServiceVideo
{
    private const VideoSourceTypeEnum VideoSourceType = VideoSourceTypeEnum.DirectShow;

    private readonly IDSFilterEnumerator _filterEnumerator;
    private readonly WindowMessagePumpDispatcher _messagePump;
    private readonly SourceCache<IDSFilter, VideoSourceIdentifier> _filters = new(ToIdentifier);
    private readonly IDisposable _windowsDevicesSub;
    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    public HardwareSystemConnectivityServiceVideoDirectShow(
        IWindowsDeviceModel windowsDeviceModel,
        IDSGraphSettings dsGraphSettings,
        WindowMessagePumpDispatcher messagePump,
        IDSFilterEnumerator filterEnumerator)
    {
        ArgumentNullException.ThrowIfNull(windowsDeviceModel);
        ArgumentNullException.ThrowIfNull(dsGraphSettings);
        _filterEnumerator = filterEnumerator ?? throw new ArgumentNullException(nameof(filterEnumerator));
        _messagePump = messagePump;

        Devices = _filters
            .Connect()
            .Transform(ToIdentifier)
            .RemoveKey()
            .AsObservableList();

        // Capture devices have no device class of their own here, so any USB device arriving or
        // leaving triggers a full re-enumeration of the filter category.
        _windowsDevicesSub = windowsDeviceModel
            .CreateDeviceChangeSet(DeviceInterfaceClasses.UsbDevice)
            .OnItemAdded(_ => UpdateAsync().ForgetAsync(e => Log.Video.Error(e)))
            .OnItemRemoved(_ => UpdateAsync().ForgetAsync(e => Log.Video.Error(e)))
            .SubCatchLog();

        UpdateAsync().ForgetAsync(e => Log.Video.Error(e));
    }

    public IObservableList<VideoSourceIdentifier> Devices { get; }
    public VideoSourceTypeEnum[] Types => [VideoSourceType];

    /// <summary>
    /// Returns null for identifiers of other source types or devices that are not listed, so other
    /// connectivity services can handle them.
    /// </summary>
    public VideoSource CreateVideoSource(VideoSourceIdentifier identifier)
    {
        if (identifier.Type != VideoSourceType)
            return null;

        using var scope = _syncRoot.EnterScope();
        var filter = _filters.Lookup(identifier);
        return filter.HasValue ? new VideoSourceDirectShow(identifier, filter.Value.Name) : null;
    }

    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier) => null;

    public Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate)
    {
        if (videoSource is not VideoSourceDirectShow)
            throw new ArgumentException("Videosource is not of type VideoSourceDirectShow");

        videoSource.UpdateProcessingTransforms();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Enumerates the filter category again and replaces the device list with the result. The COM
    /// enumeration runs on the message pump thread when there is one.
    /// </summary>
    public Task UpdateAsync()
    {
        var factory = _messagePump?.TaskFactory ?? Task.Factory;
        return factory.StartNew(Update);
    }

    private void Update()
    {
        using var scope = _syncRoot.EnterScope();
        if (_isDisposed)
            return;

        _filterEnumerator.Update();

        // Cleared and refilled in one Edit, so subscribers get a single change set.
        _filters.Edit(l =>
        {
            l.Clear();
            foreach (var filter in _filterEnumerator.Filters)
                l.AddOrUpdate(filter);
        });
    }

    private static VideoSourceIdentifier ToIdentifier(IDSFilter filter) => new(filter.MonikerString, VideoSourceType);

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            using var scope = _syncRoot.EnterScope();
            _windowsDevicesSub.Dispose();
            Devices.Dispose();
            _filters.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
