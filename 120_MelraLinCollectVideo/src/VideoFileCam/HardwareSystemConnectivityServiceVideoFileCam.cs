/*
 * Publishes the file cameras known to the client as video devices and builds video sources for
 * them. The device list is filled once, in the constructor, with each camera's serial number as
 * its identifier. Lookups by identifier trim both sides and ignore case. A serial number naming an
 * existing file yields a source reading that file, and any other yields a source labelled with the
 * camera name.
 */
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Utils.Extensions;

namespace MelraLin.Collect.Video.VideoFileCam;

public sealed class HardwareSystemConnectivityServiceVideoFileCam : IHardwareSystemConnectivityServiceVideo
{
  private readonly FileCamClient _client;
  private readonly SourceList<VideoSourceIdentifier> _devices = new();
  private bool _isDisposed;

  public HardwareSystemConnectivityServiceVideoFileCam(FileCamClient client)
  {
    _client = client ?? throw new ArgumentNullException(nameof(client));

    UpdateVideoSources();
  }

  public IObservableList<VideoSourceIdentifier> Devices => _devices;

  public VideoSourceTypeEnum[] Types => [VideoSourceTypeEnum.VIDEO_CAM];

  /// <summary>
  /// No address is ever returned for a file camera.
  /// </summary>
  public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
  {
    return null;
  }

  public VideoSource CreateVideoSource(VideoSourceIdentifier identifier)
  {
    var cameraDto = FromIdentifier(identifier);

    // Only identifiers matching a camera the client reports are accepted, and the client is
    // queried again on each call.
    if (cameraDto == null)
      throw new ArgumentException("No known video source with that identifier", nameof(identifier))
        .AddData(identifier, nameof(identifier));

    return CreateVideoSource(cameraDto);
  }

  public void Dispose()
  {
    if (_isDisposed)
      return;

    try
    {
      _client.Dispose();
      _devices.Dispose();
    }
    finally
    {
      // The flag is set in finally, so a dispose that throws is not retried on a later call.
      _isDisposed = true;
    }
  }

  public Task UpdateVideoSourceAsync(VideoSource videoSource, bool deepUpdate)
  {
    if (videoSource is not VideoSourceFile castVideoSource)
      throw new ArgumentException("Videosource is not of type VideoSourceFile");

    // Sources whose settings have not reached version 1 get one forced deep update, and the
    // version is stored so this happens only once.
    if (castVideoSource.SettingsFile.DeepUpdateVersion < 1)
    {
      deepUpdate = true;
      castVideoSource.SettingsFile.DeepUpdateVersion = 1;
    }

    // Default raw Bayer filters are applied only when a camera model name is known; processing
    // transforms are rebuilt in every case.
    if (deepUpdate && !string.IsNullOrWhiteSpace(videoSource.Originalname))
      VideoSourceDefaults.ApplyDefaultFiltersForRawBayerCamera(videoSource, videoSource.Originalname);

    videoSource.UpdateProcessingTransforms();
    return Task.CompletedTask;
  }

  private static VideoSourceIdentifier ToIdentifier(CameraDto cameraInfo)
  {
    return new VideoSourceIdentifier(cameraInfo.SerialNumber, VideoSourceTypeEnum.VIDEO_CAM);
  }

  private VideoSourceFile CreateVideoSource(CameraDto camera)
  {
    // The serial number doubles as a file path. When a file exists there, the source is built from
    // it and the camera model is extracted from the camera name.
    if (File.Exists(camera.SerialNumber))
    {
      var source = new VideoSourceFile(new FileInfo(camera.SerialNumber));
      
      var extractCameraModelFromFilename = CameraSensorDatabase.ExtractCameraModelFromFilename(camera.Name);
      
      if (!string.IsNullOrWhiteSpace(extractCameraModelFromFilename))
        source.Originalname = extractCameraModelFromFilename;
      
      return source;
    }

    return new VideoSourceFile(ToIdentifier(camera), $"FileCam ({camera.Name})");
  }

  private List<CameraDto> FindCameras()
  {
    return _client.Cameras.Get();
  }

  private CameraDto? FromIdentifier(VideoSourceIdentifier identifier)
  {
    var id = identifier.Identifier.Trim();

    return FindCameras()
      .FirstOrDefault(c => c.SerialNumber.Trim().Equals(id, StringComparison.OrdinalIgnoreCase));
  }

  private void UpdateVideoSources()
  {
    // The Select is lazy and runs inside Edit after the list is cleared, so the list is replaced
    // in one change.
    var cameraIds = FindCameras().Select(ToIdentifier);

    _devices.Edit(l =>
    {
      l.Clear();
      l.AddRange(cameraIds);
    });
  }
}
