/*
 * Discovers Halcon cameras on GigEVision, GeniCamTL and USB3Vision frame grabbers and exposes them
 * all as one live list of video source identifiers. The constructor builds one frame grabber per
 * interface, merges their device lists into Devices, and then starts a background device scan. If
 * the native library fails to load, Devices stays empty and no grabbers exist. Identifiers have
 * the form "Interface-DeviceId": ToVideoSourceId writes them, and ToDeviceId and
 * UpdateVideoSourceAsync split them back, using the interface part to pick the frame grabber.
 * Naming a source opens its device briefly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Halcon.Devices;
using MotionCatalyst.Logging;
using Vanara.PInvoke;

namespace MelraLin.Video.Halcon;

public sealed class HardwareSystemConnectivityServiceVideoHalcon : IHardwareSystemConnectivityServiceVideo
{
    private bool _isDisposed;
    private readonly IObservableList<VideoSourceIdentifier> _devices;
    /// <summary>
    /// One grabber per interface in _interfaces, keyed by interface type. The dictionary stays
    /// empty when native initialization fails, so lookups then throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<HFrameGrabberInterfaceType, HalconFrameGrabberBase> _frameGrabbers = new();

    private readonly IEnumerable<HFrameGrabberInterfaceType> _interfaces = new List<HFrameGrabberInterfaceType>
    {
        HFrameGrabberInterfaceType.GigEVision,
        HFrameGrabberInterfaceType.GeniCamTL,
        HFrameGrabberInterfaceType.USB3Vision
    };

    public HardwareSystemConnectivityServiceVideoHalcon()
    {
        Types = [VideoSourceTypeEnum.Halcon];
        // On failure the service stays usable but inert: Devices is an empty list and no frame
        // grabbers are created.
        if (!HalconNativeLibLoader.Initialize())
        {
            Log.Video.Info("Disabled because HalconNativeLibLoader.Initialize() failed");
            _devices = new SourceList<VideoSourceIdentifier>();
            return;
        }

        foreach (var hfgitf in _interfaces) _frameGrabbers[hfgitf] = HalconFrameGrabberFactory.Create(hfgitf);

        // DynamicData's Or() merges the grabbers' device lists into their union. Each entry is
        // then mapped to an "Interface-DeviceId" identifier and materialised as a list that keeps
        // following later changes.
        _devices = _frameGrabbers.Values.Select(f => f.DevicesAvailable.Connect()).ToList()
            .Or()
            .Transform(ToVideoSourceId)
            .AsObservableList();

        // The scan runs only after the merged list is subscribed, so devices found by
        // UpdateDevices flow into Devices. A failure on one grabber is logged and does not stop
        // the others.
        Task.Run(InitializeCameraList).ForgetAsync();
    }

    public IObservableList<VideoSourceIdentifier> Devices => _devices;

    public VideoSourceTypeEnum[] Types { get; }

    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
    {
        return default;
    }

    public VideoSource? CreateVideoSource(VideoSourceIdentifier identifier)
    {
        if (identifier.Type != VideoSourceTypeEnum.Halcon) return null;

        return new VideoSourceHalcon(identifier, identifier.Identifier);
    }

    public void Dispose()
    {
        // The flag is set in finally, so a second call returns at once even if the first disposal
        // threw.
        if (_isDisposed) return;
        try
        {
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public HalconFrameGrabberBase GetFrameGrabber(VideoSourceIdentifier videoSourceIdentifier)
    {
        if (videoSourceIdentifier.Type != VideoSourceTypeEnum.Halcon)
            throw new ArgumentException("VideoSourceIdentifier is not of type Halcon", nameof(videoSourceIdentifier));
        var deviceInfo = ToDeviceId(videoSourceIdentifier);
        return GetFrameGrabber(deviceInfo);
    }

    public HalconFrameGrabberBase GetFrameGrabber(HalconDeviceIdentifier deviceIdentifier)
    {
        // Throws KeyNotFoundException for an interface type with no grabber, for example after
        // native initialization failed.
        return _frameGrabbers[deviceIdentifier.InterfaceType];
    }

    public HalconDeviceIdentifier ToDeviceId(VideoSourceIdentifier videoSourceIdentifier)
    {
        // The split is limited to two parts, so only the first '-' separates interface from device
        // id. For example, "GigEVision-cam-01" gives interface GigEVision and id "cam-01". The
        // first part must parse as an HFrameGrabberInterfaceType.
        var split = videoSourceIdentifier.Identifier.Split(new[] { '-' }, 2);
        var frameGrabberInterface = Enum.Parse<HFrameGrabberInterfaceType>(split[0]);
        return new HalconDeviceIdentifier(frameGrabberInterface, split[1]);
    }

    public Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate)
    {
        // Sources that already have a custom name (non-blank and different from the identifier)
        // are left untouched, and their transforms are not refreshed either.
        if (!string.IsNullOrWhiteSpace(videoSource.Name) &&
            !videoSource.Name.Equals(videoSource.Identifier)) return Task.CompletedTask;

        if (videoSource.Type != VideoSourceTypeEnum.Halcon)
            throw new ArgumentException("VideoSource is not of type Halcon", nameof(videoSource));
        var split = videoSource.Identifier.Split(new[] { '-' }, 2);
        var frameGrabberInterface = Enum.Parse<HFrameGrabberInterfaceType>(split[0]);
        HalconDeviceIdentifier deviceIdentifier = new(frameGrabberInterface, split[1]);
        var frameGrabber = _frameGrabbers[deviceIdentifier.InterfaceType];
        try
        {
            // The device is opened with the grabber's first image format only to read its name,
            // and the open scope is disposed right away. If this fails, the error is logged and
            // the name is left as it was.
            using var ope = frameGrabber.Open(deviceIdentifier, frameGrabber.GetImageFormats().First());
            videoSource.Name = ope.GetVideoSourceName();
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Failed");
        }

        // Runs whether or not the name lookup succeeded.
        videoSource.UpdateProcessingTransforms();
        return Task.CompletedTask;
    }

    private void InitializeCameraList()
    {
        foreach (var frameGrabber in _frameGrabbers.Values)
        {
            try
            {
                frameGrabber.UpdateDevices();
            }
            catch (Exception e)
            {
                Log.Video.Error(e);
            }
        }
    }

    private VideoSourceIdentifier ToVideoSourceId(HalconDeviceIdentifier arg)
    {
        return new VideoSourceIdentifier($"{arg.InterfaceType}-{arg.Identifier}",
            VideoSourceTypeEnum.Halcon);
    }
}
