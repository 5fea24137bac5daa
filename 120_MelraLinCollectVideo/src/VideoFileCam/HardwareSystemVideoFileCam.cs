/*
 * Assembles the file camera hardware system. The initializer creates the client, and the
 * connectivity service shares that same client. The streamer factory creates a file camera
 * streamer per identifier and passes the initializer along. The two constructors differ only in
 * how the client is built.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Video.VideoFileCam;

public sealed class HardwareSystemVideoFileCam : HardwareSystemVideoBase
{
  private readonly HardwareSystemConnectivityServiceVideoFileCam _connectivityService;
  private readonly HardwareSystemInitializerVideoFileCam _initializer;
  private bool _isDisposed;
  private readonly VideoSystemStreamerFactory _streamerFactory;

  /// <param name="numCameras">The amount of default cameras that are connected</param>
  public HardwareSystemVideoFileCam(int numCameras, IPrecisionClockFactory clockFactory,
    IPrecisionTimerFactory timerFactory, ISchedulers schedulers)
    : base([VideoSourceTypeEnum.VIDEO_CAM])
  {
    ArgumentNullException.ThrowIfNull(schedulers);

    _initializer = new HardwareSystemInitializerVideoFileCam(numCameras);

    _connectivityService = new(_initializer.Client);

    _streamerFactory = new(
      id => new VideoStreamerFileCam(id, clockFactory, timerFactory, _initializer, schedulers),
      _connectivityService);
  }

  /// <param name="filePaths">The list of video paths</param>
  public HardwareSystemVideoFileCam(IEnumerable<string> filePaths, IPrecisionClockFactory clockFactory,
    IPrecisionTimerFactory timerFactory, ISchedulers schedulers)
    : base([VideoSourceTypeEnum.VIDEO_CAM])
  {
    ArgumentNullException.ThrowIfNull(schedulers);
    ArgumentNullException.ThrowIfNull(filePaths);

    _initializer = new HardwareSystemInitializerVideoFileCam(filePaths);
    _connectivityService = new(_initializer.Client);

    _streamerFactory = new(
      id => new VideoStreamerFileCam(id, clockFactory, timerFactory, _initializer, schedulers),
      _connectivityService);
  }

  public override IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress>
    ConnectivityService => _connectivityService;

  public override IHardwareSystemInitializer Initializer => _initializer;

  public override MelraLin.Collect.Core.IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory =>
    _streamerFactory;

  /// <summary>
  /// Only the connectivity service is disposed here, which also disposes the shared client. The
  /// flag is set in finally so a failure is not repeated on the next call.
  /// </summary>
  public override void Dispose()
  {
    if (_isDisposed)
      return;

    try
    {
      _connectivityService.Dispose();
    }
    finally
    {
      _isDisposed = true;
    }
  }
}
