/*
 * Exposes simulated cameras to the hardware layer as video source identifiers keyed by serial
 * number. The constructor queries the client once and publishes the identifiers into an observable
 * device list. CreateVideoSource queries the client again and matches the requested identifier
 * against serial numbers before building a source. No addresses are provided, and updating a
 * source only reapplies its processing transforms. Disposal releases the shared client and the
 * device list.
 */
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelraLin.Collect.Video.DebugCam;
public sealed class HardwareSystemConnectivityServiceVideoDebugCam : IHardwareSystemConnectivityServiceVideo
{
    private readonly DebugCamClient _client;
    private readonly SourceList<VideoSourceIdentifier> _devices = new SourceList<VideoSourceIdentifier>();
    private bool _isDisposed;

    public HardwareSystemConnectivityServiceVideoDebugCam(DebugCamClient client)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));

        // Fills Devices immediately, since nothing else in this class refreshes the list.
        UpdateVideoSources();
    }

    public DynamicData.IObservableList<VideoSourceIdentifier> Devices => _devices;

    public VideoSourceTypeEnum[] Types => [VideoSourceTypeEnum.DebugCam];

    /// <summary>
    /// Debug cameras have no address, so lookup always yields null.
    /// </summary>
    public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier) => null;

    public VideoSource CreateVideoSource(VideoSourceIdentifier identifier)
    {
        var cam = FromIdentifier(identifier);

        if (cam == null)
        {
            throw new ArgumentException($"No known video source with that identifier", nameof(identifier))
                    .AddData(identifier, nameof(identifier));
        }

        return CreateVideoSource(cam);
    }
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            _client.Dispose();
            _devices.Dispose();
        }
        finally
        {
            // Set in finally so that a second call returns early even if disposing the client
            // threw.
            _isDisposed = true;
        }
    }

    public Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate)
    {
        videoSource.UpdateProcessingTransforms();
        return Task.CompletedTask;
    }

    private static VideoSourceIdentifier ToIdentifier(CameraDto cameraInfo)
    {
        return new VideoSourceIdentifier(cameraInfo.SerialNumber, VideoSourceTypeEnum.DebugCam);
    }
    private VideoSourceDebugCam CreateVideoSource(CameraDto camera)
    {
        var id = ToIdentifier(camera);
        return new VideoSourceDebugCam(id, "DebugCam (" + camera.Name + ")");
    }

    private List<CameraDto> FindCameras() => _client.Cameras.Get();

    private CameraDto? FromIdentifier(VideoSourceIdentifier identifier)
    {
        var id = identifier.Identifier.Trim();
        // Both sides are trimmed and compared case-insensitively, so an identifier " DebugCam2 "
        // matches serial debugcam2; the first match wins and no match returns null.
        return FindCameras().FirstOrDefault(c => c.SerialNumber.Trim().Equals(id, StringComparison.OrdinalIgnoreCase));
    }

    private void UpdateVideoSources()
    {
        var cameraIds = FindCameras().Select(ToIdentifier).ToList();
        // Edit applies the clear and the refill as one batch, so subscribers see a single change
        // set rather than an empty list in between.
        _devices.Edit(l =>
        {
            l.Clear();
            l.AddRange(cameraIds);
        });
    }
}
