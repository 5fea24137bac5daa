using MelraLin.DomainModel.Video;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.IDS.Interop;
using static MelraLin.Video.IDS.Interop.uEye;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;
using DynamicData;
using DynamicData.Kernel;
using Microsoft.Win32.SafeHandles;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;


namespace MelraLin.Video.IDS;

/// <summary>
/// Tracks connected uEye cameras keyed by serial number. Discovery stays empty until OnApiReady
/// supplies the API, and every path that reads the camera list depends on it.
/// </summary>
public sealed class HardwareSystemConnectivityServiceVideoUEye : IHardwareSystemConnectivityServiceVideo, IDisposable
{
    /// <summary>
    /// Device-change events arrive in bursts; wait this long for quiet before
    /// re-enumerating.
    /// </summary>
    private static readonly TimeSpan DeviceChangeSettleTime = TimeSpan.FromMilliseconds(750);

    private IuEye _api;
    private readonly UEyeMessageManager _messageManager;
    private readonly TaskFactory _taskFactory;
    private readonly IWindowsDeviceModel _windowsDeviceModel;
    private readonly ISchedulers _schedulers;
    private readonly DisposableGroup _registeredMessages = new DisposableGroup();
    /// <summary>
    /// Keyed by ToIdentifier, so two entries with the same serial number collapse into one key.
    /// </summary>
    private readonly SourceCache<UEYE_CAMERA_INFO, VideoSourceIdentifier> _devicesWithInfo = new SourceCache<UEYE_CAMERA_INFO, VideoSourceIdentifier>(ToIdentifier);
    private readonly IObservableList<VideoSourceIdentifier> _devices;
    private bool _isDisposed;

    /// <summary>
    /// Constructor for deferred API injection.
    /// The API is injected later through <see cref="OnApiReady"/>.
    /// </summary>
    public HardwareSystemConnectivityServiceVideoUEye(
        UEyeMessageManager messageManager,
        TaskFactory taskFactory,
        IWindowsDeviceModel windowsDeviceModel,
        ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(messageManager);
        ArgumentNullException.ThrowIfNull(taskFactory);
        ArgumentNullException.ThrowIfNull(windowsDeviceModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        _messageManager = messageManager;
        _taskFactory = taskFactory;
        _windowsDeviceModel = windowsDeviceModel;
        _schedulers = schedulers;
        // Projects the keyed cache to a plain list of identifiers. The list is disposed before the
        // cache in Dispose.
        _devices = _devicesWithInfo
            .Connect()
            .Transform(ToIdentifier)
            .RemoveKey()
            .AsObservableList();
    }

    /// <summary>
    /// Injects the uEye API once it is constructed and subscribes the
    /// device-change watchers. Until called, camera discovery stays empty.
    /// Calls made after <see cref="Dispose"/> are ignored.
    /// </summary>
    internal void OnApiReady(IuEye api)
    {
        ArgumentNullException.ThrowIfNull(api);
        // This check is not locked, so a Dispose racing with this call can still let the
        // subscriptions below be added after disposal.
        if (_isDisposed) return;
        _api = api;
        try
        {
            // Registration order matters only for cleanup: everything added here is torn down
            // together when _registeredMessages is disposed.
            _registeredMessages.Add(WatchWindowsDeviceChanges());
            _registeredMessages.Add(
                _messageManager.RegisterMessage(CameraHandle.NULL, 4098)
                    .Throttle(100.ms()).Subscribe(_ => HandleConnected()));
            _registeredMessages.Add(
                _messageManager.RegisterMessage(CameraHandle.NULL, 4097)
                    .Throttle(100.ms()).Subscribe(_ => HandleDisconnected()));
            // Initial enumeration runs off the caller's thread. Failures are logged inside
            // InitializeCameraList, so the discarded task does not fault silently.
            _ = _taskFactory.StartNew(InitializeCameraList)
                .ForgetAsync();
        }
        catch (Exception e)
        {
            // A failure partway through leaves any already-added subscriptions active; they are
            // still released on Dispose.
            Log.Video.Error(e, "Failed to register uEye device-change messages; camera discovery stays empty");
        }
    }

    /// <summary>
    /// Watches OS-level USB device changes of uEye devices and re-enumerates
    /// the cameras. A burst of changes is collapsed into a single re-enumeration
    /// after <see cref="DeviceChangeSettleTime"/> of quiet.
    /// </summary>
    private IDisposable WatchWindowsDeviceChanges()
    {
        // IsUEyeDevice filters to uEye devices only, so unrelated USB activity
        // does not trigger a re-enumeration.
        return _windowsDeviceModel
            .CreateDeviceChangeSet(DeviceInterfaceClasses.UsbDevice, IsUEyeDevice)
            .Select(_ => Unit.Default)
            .Throttle(DeviceChangeSettleTime, _schedulers.Default)
            .Subscribe(_ =>
            {
                Log.Video.Debug("IDS USB device change reported by Windows, re-enumerating cameras");
                // Re-enumeration is pushed onto the task factory so the scheduler thread is not
                // blocked by the driver call.
                _taskFactory.StartNew(ReEnumerateCameraList)
                    .ForgetAsync();
            });
    }

    /// <summary>
    /// Returns true for devices that look like an IDS uEye camera, matched by
    /// vendor id or by the device name; anything else is ignored.
    ///
    /// IDS uEye VID is <c>1409</c>.
    /// </summary>
    internal static bool IsUEyeDevice(DeviceInfo device)
    {
        if (device == null) return false;
        // IDS uEye VID.
        if (device.DeviceInstanceId?.Contains("VID_1409", StringComparison.OrdinalIgnoreCase) == true)
        {
            return true;
        }

        // A null name or null instance id falls through to false, so devices missing both are
        // ignored.
        return device.FriendlyNameOrDescription?.Contains("uEye", StringComparison.OrdinalIgnoreCase) == true;
    }
    /// <summary>
    /// Used for OS-triggered refreshes. It skips work once disposed because the cache may already
    /// be gone.
    /// </summary>
    private void ReEnumerateCameraList()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            Update();
        }
        catch (Exception e)
        {
            Log.Video.Error(e, "Re-enumeration after a device change failed");
        }
    }
    private void InitializeCameraList()
    {
        try
        {
            Update();
        }
        catch (Exception e)
        {
            Log.Video.Error(e);
        }
    }

    public IObservableList<VideoSourceIdentifier> Devices => _devices;

    public VideoSourceTypeEnum[] Types => [VideoSourceTypeEnum.UEye];

    /// <summary>
    /// uEye cameras are addressed by serial number only, so there is never a separate address.
    /// </summary>
    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
    {
        return null;
    }

    public VideoSource? CreateVideoSource(VideoSourceIdentifier identifier)
    {
        if (identifier.Type != VideoSourceTypeEnum.UEye) return null;

        // Queries the driver live rather than the cache, so a camera not yet reflected in Devices
        // can still be created.
        UEYE_CAMERA_INFO? cameraInfo = FromIdentifier(identifier);
        if (cameraInfo != null)
        {
            return CreateVideoSource(cameraInfo.Value);
        }

        return null;
    }

    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            // Subscriptions go first so no handler can edit the cache while it is being disposed.
            _registeredMessages.Dispose();
            _devices.Dispose();
            _devicesWithInfo.Dispose();
        }
        finally
        {
            // Set in finally so a throwing disposal is not retried on a second call.
            _isDisposed = true;
        }
    }

    public Task UpdateVideoSourceAsync(VideoSource vs, bool deepUpdate)
    {
        if (vs is not VideoSourceUEye videoSource)
        {
            throw new ArgumentException("videosource is not of type VideoSourceUEye");
        }

        // Sources that were never deep-updated get a deep update once.
        if (videoSource.SettingsUEye.DeepUpdateVersion < 1)
        {
            deepUpdate = true;
            videoSource.SettingsUEye.DeepUpdateVersion = 1;
        }

        if (deepUpdate)
        {
            // Reset filter parameters to model-specific defaults
            string modelName = GetModelNameFromVideoSource(videoSource);
            VideoSourceDefaults.ApplyDefaultFiltersForRawBayerCamera(videoSource, modelName);
        }

        // Workaround: UI122xLE-C - reset AOI because fidgety
        if (videoSource.Name.Contains("UI122xLE-C") && videoSource.SettingsUEye.RegionHeight == 0 && videoSource.SettingsUEye.RegionWidth == 0)
        {
            videoSource.SettingsUEye.RegionX = 106;
            videoSource.SettingsUEye.RegionWidth = 540;
        }

        // Runs on every call so that filter and area changes made above take effect.
        videoSource.UpdateProcessingTransforms();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Extracts the camera model name from a VideoSource's Name property.
    /// </summary>
    private string GetModelNameFromVideoSource(VideoSourceUEye videoSource)
    {
        // Name format is "IDS uEye {Model}" e.g. "IDS uEye UI122xLE-C"
        string name = videoSource.Name;
        if (string.IsNullOrEmpty(name))
            return string.Empty;

        // Remove "IDS uEye " prefix if present
        const string prefix = "IDS uEye ";
        if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            // For example, "IDS uEye UI122xLE-C" yields "UI122xLE-C". A name without the prefix is
            // returned unchanged.
            return name.Substring(prefix.Length);
        }

        return name;
    }

    private static VideoSourceUEye CreateVideoSource(UEYE_CAMERA_INFO cameraInfo)
    {
        VideoSourceIdentifier identifier = ToIdentifier(cameraInfo);

        return new VideoSourceUEye(identifier, "IDS uEye " + cameraInfo.Model);
    }

    private static VideoSourceIdentifier ToIdentifier(UEYE_CAMERA_INFO cameraInfo)
    {
        return new VideoSourceIdentifier(cameraInfo.SerNo, VideoSourceTypeEnum.UEye);
    }

    private UEYE_CAMERA_INFO[] FindCameras()
    {
        try
        {
            return UEyeHelpers.GetCameraList(_api);
        }
        catch (Exception e)
        {
            Log.Video.Error(e, "Camera enumeration failed");
        }
        // Any enumeration failure reads as "no cameras", so Update will then remove every cached
        // camera.
        return [];
    }

    private UEYE_CAMERA_INFO? FromIdentifier(VideoSourceIdentifier identifier)
    {
        UEYE_CAMERA_INFO[] cameras = FindCameras();
        foreach (UEYE_CAMERA_INFO cameraInfo in cameras)
        {
            // The match ignores case and surrounding whitespace. The cache key in ToIdentifier
            // uses the raw SerNo, so the two lookups can disagree on such serials.
            string cameraSerial = cameraInfo.SerNo.ToLowerInvariant().Trim();
            string wantedSerial = identifier.Identifier.ToLowerInvariant().Trim();
            if (cameraSerial == wantedSerial)
            {
                return (cameraInfo);
            }
        }
        return null;
    }

    private void HandleConnected()
    {
        Log.Video.Debug("");
        Update();
    }

    private void HandleDisconnected()
    {
        Log.Video.Debug("");
        Update();
    }

    private void Update()
    {
        UEYE_CAMERA_INFO[] cameras = FindCameras();

        // Entries match on serial and device id, so a camera that reappears with a new device id
        // counts as removed and re-added.
        _devicesWithInfo.EditDiff(cameras, (left, right) => left.SerNo == right.SerNo && left.dwDeviceID == right.dwDeviceID);
    }

    /// <summary>
    /// Camera information lookup by identifier
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public Optional<UEYE_CAMERA_INFO> GetCameraInfo(VideoSourceIdentifier id)
    {
        // Reads only the cached snapshot from the last Update, not the driver.
        return _devicesWithInfo.Lookup(id);
    }
}
