/*
 * Assembles the uEye video hardware system around one injected message pump: the pump feeds a
 * message manager, the manager and the pump's task factory feed the connectivity service, and the
 * streamer factory builds a VideoStreamerUEye per source identifier from these shared pieces. Once
 * base initialization finishes, the loaded native API is passed to the message manager and the
 * connectivity service. Disposal tears down the connectivity service, the message manager and the
 * pump, in that order.
 */
namespace MelraLin.Video.IDS;

using Collect.Core;
using MelraLin.Win32.CustomDispatcher;
using MelraLin.Win32.SystemEnvironment;
using Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using Interop;
using TelnoRen.Utilities.Time;

public sealed class HardwareSystemVideoUEye : HardwareSystemVideoBase
{
  private readonly HardwareSystemConnectivityServiceVideoUEye _connectivityService;
  private readonly HardwareSystemInitializerVideoUEye _initializer;
  private readonly UEyeMessageManager _messageManager;
  private readonly WindowMessagePumpDispatcher _messagePump;
  private readonly VideoSystemStreamerFactory _streamerFactory;
  private bool _isDisposed;

  public HardwareSystemVideoUEye(IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, ISchedulers schedulers, WindowMessagePumpDispatcher messagePump, IWindowsDeviceModel windowsDeviceModel) : base(VideoSourceTypeEnum.uEyeCam)
  {
    _messagePump = messagePump;
    _initializer = new HardwareSystemInitializerVideoUEye();
    _messageManager = new UEyeMessageManager(_messagePump);
    _connectivityService =
      new HardwareSystemConnectivityServiceVideoUEye(_messageManager, _messagePump.TaskFactory, windowsDeviceModel, schedulers);
    // The lambda reads API when a streamer is requested, not at construction, so streamers see the
    // API that the loader holds at that moment.
    _streamerFactory = new VideoSystemStreamerFactory(
      id =>
      {
        return new VideoStreamerUEye(id, API, clockFactory, timerFactory, _initializer, _connectivityService, schedulers);
      }, _connectivityService);
  }

  /// <summary>
  /// Reads the loader's static API on every access instead of caching it.
  /// </summary>
  public IuEye API => UEyeNativeLibLoader.API;

  protected override void OnPostInitialization()
  {
    IuEye api = API;
    // The API is read once here, so both consumers get the same instance.
    _messageManager.OnApiReady(api);
    _connectivityService.OnApiReady(api);
  }

  public override IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress>
    ConnectivityService => _connectivityService;

  public override IHardwareSystemInitializer Initializer => _initializer;

  public override MelraLin.Collect.Core.IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory =>
    _streamerFactory;

  public override void Dispose()
  {
    // Repeated Dispose calls return at once.
    if (_isDisposed)
    {
      return;
    }

    try
    {
      _connectivityService.Dispose();
      _messageManager.Dispose();
      _messagePump.Dispose();
    }
    finally
    {
      // Set in finally, so the object counts as disposed even if one of the disposals throws.
      _isDisposed = true;
    }
  }
}
