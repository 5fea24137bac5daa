/*
 * Discovers machine-vision cameras through the MvCamCtrl SDK and publishes them as an observable
 * list of video source identifiers. Windows arrival and removal events for the USB3 Vision device
 * class, narrowed by a fixed substring of the instance id, trigger Update. Update re-enumerates
 * GigE and USB3 devices under a lock, turns each native descriptor into a DeviceInfo record, and
 * refills a keyed cache that Devices projects. CreateVideoSource reads that cache, while
 * GetDevInfo and UpdateVideoSourceAsync query the SDK directly to read model names. Nothing is
 * enumerated until the Initializer reports Initialized.
 */
using System.Net;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using MvCamCtrl.NET;
using TelnoRen.Utilities;
using static MelraLin.Win32.DeviceManagement.DeviceClassType;
using static MvCamCtrl.NET.MyCamera;

namespace MelraLin.Video.MVS;

public sealed class Connectivity : IHardwareSystemConnectivityServiceVideo, IDisposable
{
    /// <summary>
    /// Checked by the constructor and by Update, which skip SDK enumeration until it reports
    /// Initialized.
    /// </summary>
    private readonly Initializer _initializer;
    private const VideoSourceTypeEnum VideoSourceType = VideoSourceTypeEnum.VideoSourceMVS;
    private bool _isDisposed;

    /// <summary>
    /// Windows device class watched for hot-plug changes, identified to the change set by this
    /// class GUID.
    /// </summary>
    public static readonly DeviceClassInfo Usb3VisionDevice = new("MvisionUSB", "USB3 Vision Cameras",
        new Guid("e6f501e6-d4d6-4501-ac39-4f774609fa98"), DeviceClassType.Usb);

    private readonly IDisposable _windowsDevicesSub;

    /// <summary>
    /// Keyed by the identifier inside each record, so two enumerated devices with the same serial
    /// number collapse into one entry, and the later one wins.
    /// </summary>
    private readonly SourceCache<DeviceInfo, VideoSourceIdentifier> _devicesWithInfo =
        new(ToIdentifier);

    /// <summary>
    /// Serializes Update, FromIdentifier and NotifyDeviceDisconnected, so a lookup or removal never
    /// interleaves with the clear-and-refill in Update.
    /// </summary>
    private readonly Lock

        _syncRoot = new();

    /// <summary>
    /// When true, FilterOutDevice drops every device whose manufacturer name is not one of the two
    /// accepted values.
    /// </summary>
    private static readonly bool FilterToOnlySupportedDevices = true;

    /// <summary>
    /// DeviceVersion is set by the derived records to "GigE_" plus the serial number, or "USB3_"
    /// plus the device number.
    /// </summary>
    public record class DeviceInfo(uint nTLayerType, VideoSourceIdentifier identifier, string DeviceVersion)
    {
        public string? Name { get; init; }
    }

    public sealed record DeviceInfoGIGE(VideoSourceIdentifier identifier, MV_CC_DEVICE_INFO deviceInfo,
        MV_GIGE_DEVICE_INFO stGigEDeviceInfo, IPAddress Address)
        : DeviceInfo(MyCamera.MV_GIGE_DEVICE, identifier, $"GigE_{stGigEDeviceInfo.chSerialNumber}");

    public sealed record DeviceInfoUSB3(VideoSourceIdentifier identifier, MV_CC_DEVICE_INFO deviceInfo,
        MV_USB3_DEVICE_INFO stUSB3DeviceInfo, uint DeviceNumber)
        : DeviceInfo(MyCamera.MV_USB_DEVICE, identifier, $"USB3_{DeviceNumber}");

    public Connectivity(Initializer initializer, IWindowsDeviceModel windowsDeviceModel, ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(windowsDeviceModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        _initializer = initializer ?? throw new ArgumentNullException(nameof(initializer));

        // The handlers ignore which item changed; any matching add or remove triggers a full
        // re-enumeration on the default scheduler.
        _windowsDevicesSub = windowsDeviceModel
            .CreateDeviceChangeSet(Usb3VisionDevice, FilterDevice)
            .ObserveOn(schedulers.Default)
            .OnItemAdded(_ => Update())
            .OnItemRemoved(_ => Update())
            .SubCatchLog();

        // Devices mirrors the cache without its keys, so it changes exactly when the cache is
        // edited.
        Devices = _devicesWithInfo
            .Connect()
            .Transform(ToIdentifier)
            .RemoveKey()
            .AsObservableList();

        // Fills the cache once in the background so Devices is not empty until the first hot-plug
        // event; failures are logged rather than thrown.
        if (initializer.Initialized)
        {
            Task.Run(Update)
                .ForgetAsync(e => Log.Video.Error(e));
        }
    }

    private bool FilterDevice(MelraLin.Win32.SystemEnvironment.DeviceInfo arg)
    {
        return arg.DeviceInstanceId.Contains("VID_2BDF");
    }

    public IObservableList<VideoSourceIdentifier> Devices { get; }
    public VideoSourceTypeEnum[] Types => [VideoSourceType];

    /// <summary>
    /// Pins the buffer and marshals its leading bytes into T. A buffer shorter than the marshaled
    /// size throws; for example, 10 bytes for a 16-byte struct fails, and extra trailing bytes are
    /// ignored.
    /// </summary>
    public static T BytesToStruct<T>(byte[] b)
    {
        if (Marshal.SizeOf<T>() > b.Length)
            throw new ArgumentException("Byte array size is smaller than expected")
                .AddData(b.Length, "b.Length")
                .AddData(typeof(T), "typeof(T)");

        unsafe
        {
            fixed (byte* pb = b)
            {
                return Marshal.PtrToStructure<T>(new IntPtr(pb))!;
            }
        }
    }

    public VideoSource? CreateVideoSource(VideoSourceIdentifier identifier)
    {
        // Other source types yield null, and MVS identifiers only resolve to devices present in
        // the cache after the last Update.
        if (identifier.Type != VideoSourceTypeEnum.VideoSourceMVS) return null;
        var e = FromIdentifier(identifier);
        return e.HasValue ? CreateVideoSource(e.Value) : null;
    }

    public void Dispose()
    {
        // A repeat call does nothing; the flag is set in finally, so even a throwing disposal is
        // not retried.
        if (_isDisposed) return;

        try
        {
            _windowsDevicesSub.Dispose();
            Devices.Dispose();
            _devicesWithInfo.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Enumerates the SDK afresh instead of reading the cache, and throws
    /// ArgumentOutOfRangeException when no enumerated, unfiltered device matches id.
    /// </summary>
    public MV_CC_DEVICE_INFO GetDevInfo(VideoSourceIdentifier id)
    {
        const uint nLayerType =
            MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE;
        var stDevList = new MV_CC_DEVICE_INFO_LIST();

        VideoExceptionMVS.ThrowIfError(MyCamera.MV_CC_EnumDevices_NET(nLayerType, ref stDevList),
            nameof(MyCamera.MV_CC_EnumDevices_NET));

        for (var i = 0; i < stDevList.nDeviceNum; i++)
        {
            var mvInfo =
                Marshal.PtrToStructure<MV_CC_DEVICE_INFO>(stDevList.pDeviceInfo[i]);

            // Goes through ToDeviceInfo so identifiers are built exactly as in the cache; unknown
            // transports and filtered manufacturers are skipped.
            var info = ToDeviceInfo(mvInfo);
            if (info == null) continue;

            if (id == info.identifier) return mvInfo;
        }

        throw new ArgumentOutOfRangeException(nameof(id), "Could not find device for id")
            .AddData(id, nameof(id));
    }

    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
    {
        return null;
    }

    public Task UpdateVideoSourceAsync(VideoSource vs, bool deepUpdate)
    {
        if (vs is not VideoSourceMVS vsImp)
            throw new ArgumentException("Videosource is not of type VideoSourceMVS");

        // A source last deep-updated below version 2 is forced through one deep update and then
        // stamped 2, so later calls with deepUpdate false skip the SDK query.
        if (vsImp.SettingsMVS.DeepUpdateVersion < 2)
        {
            deepUpdate = true;
        }

        if (deepUpdate)
        {
            var sourceIdentifier = new VideoSourceIdentifier(vsImp.Identifier, vsImp.Type);
            // Throws if the camera is not currently enumerable, so a deep update needs the device
            // connected.
            var deviceInfo = GetDevInfo(sourceIdentifier);

            var modelName = GetModelNameFromDeviceInfo(deviceInfo);

            VideoSourceDefaults.ApplyDefaultFiltersForRawBayerCamera(vsImp, modelName);

            if (vsImp.SettingsMVS.DeepUpdateVersion < 2)
                vsImp.SettingsMVS.DeepUpdateVersion = 2;
        }

        // Runs on every call, whether or not a deep update happened.
        vsImp.UpdateProcessingTransforms();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Unpacks the transport-specific byte block chosen by nTLayerType; unknown transports give an
    /// empty model name.
    /// </summary>
    private static string GetModelNameFromDeviceInfo(MV_CC_DEVICE_INFO deviceInfo)
    {
        switch (deviceInfo.nTLayerType)
        {
            case MyCamera.MV_GIGE_DEVICE:
                var gigEInfo = BytesToStruct<MV_GIGE_DEVICE_INFO>(deviceInfo.SpecialInfo.stGigEInfo);
                return gigEInfo.chModelName;

            case MyCamera.MV_USB_DEVICE:
                var usbInfo = BytesToStruct<MV_USB3_DEVICE_INFO>(deviceInfo.SpecialInfo.stUsb3VInfo);
                return usbInfo.chModelName;

            default:
                return string.Empty;
        }
    }

    private static VideoSourceMVS CreateVideoSource(DeviceInfo cameraInfo)
    {
        return new VideoSourceMVS(ToIdentifier(cameraInfo), cameraInfo.Name);
    }

    private static VideoSourceIdentifier ToIdentifier(DeviceInfo deviceInfo) => deviceInfo.identifier;

    /// <summary>
    /// Returns an empty Optional when the identifier is not cached.
    /// </summary>
    private Optional<DeviceInfo> FromIdentifier(VideoSourceIdentifier identifier)
    {
        using var scope = _syncRoot.EnterScope();
        return _devicesWithInfo.Lookup(identifier);
    }

    /// <summary>
    /// The identifier is the serial number paired with the MVS type, so a camera keeps the same
    /// identifier across reconnects. Returns null for other transports or for filtered
    /// manufacturers.
    /// </summary>
    public static DeviceInfo? ToDeviceInfo(MV_CC_DEVICE_INFO stDevInfo)
    {
        switch (stDevInfo.nTLayerType)
        {
            case MyCamera.MV_GIGE_DEVICE:
                var gigeDeviceInfo = BytesToStruct<MV_GIGE_DEVICE_INFO>(stDevInfo.SpecialInfo.stGigEInfo);

                var gigeId = new VideoSourceIdentifier(gigeDeviceInfo.chSerialNumber, VideoSourceType);

                if (FilterOutDevice(gigeDeviceInfo.chManufacturerName)) return null;

                // The address comes from the SDK's current-IP field, passed as-is to IPAddress.
                return new DeviceInfoGIGE(gigeId, stDevInfo, gigeDeviceInfo, new IPAddress(gigeDeviceInfo.nCurrentIp))
                {
                    Name = ShortenIfFoxOrLynx(gigeDeviceInfo.chModelName)
                };

            case MyCamera.MV_USB_DEVICE:
                var usbDeviceInfo = BytesToStruct<MV_USB3_DEVICE_INFO>(stDevInfo.SpecialInfo.stUsb3VInfo);
                var usbId = new VideoSourceIdentifier(usbDeviceInfo.chSerialNumber, VideoSourceType);

                if (FilterOutDevice(usbDeviceInfo.chManufacturerName)) return null;

                return new DeviceInfoUSB3(usbId, stDevInfo, usbDeviceInfo, usbDeviceInfo.nDeviceNumber)
                {
                    Name = ShortenIfFoxOrLynx(usbDeviceInfo.chModelName)
                };
            default: return null;
        }
    }

    private static bool FilterOutDevice(string manufacturerName)
    {
        if (!FilterToOnlySupportedDevices)
            return false;

        // Exact, case-sensitive comparison: "U3V" and "GEV" are kept, and anything else, including
        // an empty name, is dropped.
        return manufacturerName != "U3V" && manufacturerName != "GEV";
    }

    /// <summary>
    /// Case-sensitive, and Fox is checked first, so a model name containing both words becomes
    /// "Fox"; any other name is returned unchanged.
    /// </summary>
    private static string ShortenIfFoxOrLynx(string modelName)
    {
        if (modelName.Contains("Fox"))
            return "Fox";

        if (modelName.Contains("Lynx"))
            return "Lynx";

        return modelName;
    }

    public void Update()
    {
        // Before SDK initialization this returns silently and leaves the cache as it was.
        if (!_initializer.Initialized)
            return;

        using var scope = _syncRoot.EnterScope();

        var stDevList = new MV_CC_DEVICE_INFO_LIST();
        const uint cLyerType = MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE;
        // If enumeration fails, the exception is thrown before Edit runs, so the cache keeps its
        // previous contents.
        VideoExceptionMVS.ThrowIfError(
            MyCamera.MV_CC_EnumDevices_NET(cLyerType, ref stDevList),
            nameof(MyCamera.MV_CC_EnumDevices_NET));

        // Clear and refill happen in one Edit, so Devices subscribers get a single batched change
        // rather than a transiently empty list, and devices no longer enumerated drop out.
        _devicesWithInfo.Edit(l =>
        {
            l.Clear();
            for (var i = 0; i < stDevList.nDeviceNum; i++)
            {
                var info = ToDeviceInfo(Marshal.PtrToStructure<MV_CC_DEVICE_INFO>(stDevList.pDeviceInfo[i]));
                if (info == null) continue;
                l.AddOrUpdate(info, info.identifier);
            }
        });
    }

    /// <summary>
    /// Removes one entry without re-enumerating; a later Update adds it back if the SDK still lists
    /// the device.
    /// </summary>
    internal void NotifyDeviceDisconnected(VideoSourceIdentifier id)
    {
        using var scope = _syncRoot.EnterScope();
        _devicesWithInfo.Remove(id);
    }
}
