using System.Reactive.Linq;
using DynamicData;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware.Video;

/// <summary>
/// Keeps a live list of camera devices: one device for each video source that the video source
/// management service reports connected and available. A camera that disconnects leaves the list
/// and its device is disposed; whether it is enabled stays on its video source.
/// </summary>
public sealed class VideoDevicesModel : IVideoDevicesModel
{
    private bool _isDisposed;
    private readonly IObservableList<IVideoDeviceModelDevice> _devices;

    public VideoDevicesModel(
        ISchedulers schedulerProvider,
        VideoSourceManagementService videoSourceManagementService,
        IVideoDeviceModelDeviceFactory deviceFactory)
    {
        ArgumentNullException.ThrowIfNull(schedulerProvider);
        ArgumentNullException.ThrowIfNull(videoSourceManagementService);
        ArgumentNullException.ThrowIfNull(deviceFactory);

        // The service lists every known source, saved ones included, and flips IsConnected and
        // IsAvailable as cameras come and go, so the refreshes here turn those flips into adds and
        // removes. Devices are built on the default scheduler, off the thread that updates the
        // sources.
        _devices = videoSourceManagementService.VideoSources
            .Connect()
            .AutoRefresh(v => v.IsConnected)
            .AutoRefresh(v => v.IsAvailable)
            .Filter(v => v.IsConnected && v.IsAvailable)
            .ObserveOn(schedulerProvider.Default)
            .OnItemAdded(v => Log.Model.Debug($"Added video device: {v}"))
            .OnItemRemoved(v => Log.Model.Debug($"Removed video device: {v}"), true)
            .Transform(v =>
            {
                try
                {
                    return deviceFactory.Create(v);
                }
                catch (Exception ex)
                {
                    Log.Model.Error(ex, $"Failed to create VideoDevice for {v}; excluding it from discovery");
                    return null;
                }
            })
            .Filter(v => v != null)
            .Catch((Exception e) =>
            {
                Log.Model.Error(e, "Video device discovery pipeline faulted; no further devices will be discovered this session");
                return Observable.Empty<IChangeSet<IVideoDeviceModelDevice>>();
            })
            .DisposeMany()
            .AsObservableList();
    }

    public IObservableList<IVideoDeviceModelDevice> Devices => _devices;

    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
